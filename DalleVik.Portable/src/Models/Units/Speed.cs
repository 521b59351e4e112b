/*
 * Holds a speed as a float in kilometers per hour, readable as meters per second or miles per
 * hour, with factories that divide by the same factors the getters multiply by. The
 * KilometersPerHour property has a public setter, so a value can be changed after creation, and no
 * range check is made. Equality allows a 0.05 km/h difference.
 */
using System;

namespace DalleVik.Portable.Models.Units
{
    public struct Speed
    {
        internal const float EqualityTolerance = 0.05f;
        /// <summary>
        /// Reciprocal of 1.609344 km per mile: 100 km/h reads as about 62.14 mph, and
        /// InMilesPerHour(62.14) divides to give about 100 km/h.
        /// </summary>
        private const float KphToMphFactor = (float)(1.0 / 1.609344);
        /// <summary>
        /// About 1/3.6: 36 km/h reads as 10 m/s, and InMetersPerSecond(10) gives about 36 km/h.
        /// </summary>
        private const float KphToMpsFactor = 0.2777778f;

        //all units stored in kilometers per hour
        private float kilometersPerHour;

        private Speed(float quantity)
        {
            this.kilometersPerHour = quantity;
        }

        public float KilometersPerHour
        {
            get
            {
                return kilometersPerHour;
            }

            set
            {
                this.kilometersPerHour = value;
            }
        }

        public float MetersPerSecond => this.kilometersPerHour * KphToMpsFactor;

        public float MilesPerHour => this.kilometersPerHour * KphToMphFactor;

        public static Speed InKilometersPerHour(float quantity)
        {
            return new Speed(quantity);
        }

        public static Speed InMetersPerSecond(float quantity)
        {
            return new Speed(quantity / KphToMpsFactor);
        }

        public static Speed InMilesPerHour(float quantity)
        {
            return new Speed(quantity / KphToMphFactor);
        }

        public static bool operator ==(Speed firstSpeed, Speed secondSpeed)
        {
            return Math.Abs(firstSpeed.kilometersPerHour - secondSpeed.kilometersPerHour) <= EqualityTolerance;
        }

        public static bool operator !=(Speed firstSpeed, Speed secondSpeed)
        {
            return !(firstSpeed == secondSpeed);
        }

        public override bool Equals(object obj)
        {
            try
            {
                // The is-check comes before the cast, so null or another type yields false.
                return obj is Speed && (Speed)obj == this;
            }
            catch (InvalidCastException)
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return this.kilometersPerHour.GetHashCode();
        }

        /// <summary>
        /// 88.47 km/h prints as "88.5km/h".
        /// </summary>
        public override string ToString() => BaseUnit.ToString(this.KilometersPerHour, "km/h");
    }
}
