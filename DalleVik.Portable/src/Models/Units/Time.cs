/*
 * Keeps a duration as one float in seconds. Each factory scales its input into seconds, and the
 * read properties multiply or divide back out, with Hours built on Minutes. Seconds has a public
 * setter, so a copy can be changed in place. Equality uses the 1 ms tolerance in ==, which Equals
 * reuses after a type check. GetHashCode hashes the exact float.
 */
using System;

namespace DalleVik.Portable.Models.Units
{
    /// <summary>
    /// Stored in seconds. Example: InHours(1.5) gives 5400 s, which reads as 90 Minutes.
    /// </summary>
    public struct Time
    {
        internal const float EqualityTolerance = 0.001f;
        private const float SecondsPerMinute = 60f;
        private const float MinutesPerHour = 60f;
        private const float MillisecondsPerSecond = 1000.0f;

        private float seconds;

        private Time(float quantitySeconds)
        {
            this.seconds = quantitySeconds;
        }

        public float Minutes => this.seconds / SecondsPerMinute;

        public float Seconds
        {
            get => this.seconds;
            set => this.seconds = value;
        }

        /// <summary>
        /// Dividing Minutes by 60 gives the same result as dividing seconds by 3600, up to float
        /// rounding.
        /// </summary>
        public float Hours => this.Minutes / MinutesPerHour;

        /// <summary>
        /// This reads through the Seconds property, so 0.25 s gives 250 ms.
        /// </summary>
        public float Milliseconds => this.Seconds * MillisecondsPerSecond;

        public static Time InHours(float quantity)
        {
            // This multiplies by 60 twice, so 2 h becomes 7200 s.
            return new Time(quantity * MinutesPerHour * SecondsPerMinute);
        }

        public static Time InMinutes(float quantity)
        {
            return new Time(quantity * SecondsPerMinute);
        }

        public static Time InSeconds(float quantity)
        {
            return new Time(quantity);
        }

        public static Time InMilliseconds(float quantity)
        {
            // Example: 2500 ms gives 2.5 s.
            return new Time(quantity / MillisecondsPerSecond);
        }

        public static bool operator ==(Time firstEnergy, Time secondEnergy)
        {
            // The tolerance is 1 ms. From 16384 s (about 4.5 h) up, neighbouring float values are
            // more than 0.001 s apart, so only identical values match there.
            return Math.Abs(firstEnergy.seconds - secondEnergy.seconds) <= EqualityTolerance;
        }

        public static bool operator !=(Time firstTime, Time secondTime)
        {
            return !(firstTime == secondTime);
        }

        public override int GetHashCode()
        {
            return this.seconds.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            try
            {
                // Null and other boxed types fail the is test, so they return false before any
                // cast.
                return obj is Time && (Time)obj == this;
            }
            catch (InvalidCastException)
            {
                return false;
            }
        }
    }
}
