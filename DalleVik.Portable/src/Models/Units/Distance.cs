/*
 * Holds a length as a double in meters. Each In factory converts its input into meters and each
 * getter converts back, so any unit-to-unit conversion passes through meters. No range check is
 * made, and the Meters property has a public setter, so a value can be changed after creation and
 * can be negative. Implicit conversions to and from double treat the double as meters, and
 * equality allows a 0.05 m difference.
 */
using System;

namespace DalleVik.Portable.Models.Units
{
    public struct Distance
    {
        internal const double EqualityTolerance = 0.05;
        internal const double MetersPerNauticalMile = 1852;
        internal const double MetersPerMile = 1609.344;
        private const double MetersPerKilometer = 1000; // Meters to Kilometer (1000 m = 1 km)
        private const double MetersPerFoot = 0.3048;
        private const double MetersPerYard = 0.9144000000000001;
        private const double CentimetersPerMeter = 100.0f;
        /// <summary>
        /// Inches use this inverse factor, so InInches divides and Inches multiplies: 39.3701 in is
        /// 1 m.
        /// </summary>
        private const double InchesPerMeter = 39.3701;

        //all units stored in meters
        private double meters;

        private Distance(double quantityMeters)
        {
            this.meters = quantityMeters;
        }

        public double Centimeters => this.meters * CentimetersPerMeter;

        public double Inches => this.meters * InchesPerMeter;

        public double Meters
        {
            get
            {
                return meters;
            }

            set
            {
                this.meters = value;
            }
        }

        public double Kilometers => this.meters / MetersPerKilometer;

        public double Feet => this.meters / MetersPerFoot;

        public double Yards => this.meters / MetersPerYard;

        public double Miles => this.meters / MetersPerMile;

        public double NauticalMiles => this.meters / MetersPerNauticalMile;

        public static Distance InCentimeters(double quantity)
        {
            return new Distance(quantity / CentimetersPerMeter);
        }

        public static Distance InInches(double quantity)
        {
            return new Distance(quantity / InchesPerMeter);
        }

        public static Distance InMeters(double quantity)
        {
            return new Distance(quantity);
        }

        /// <summary>
        /// Nullable overload: null in gives null out; otherwise the result matches the plain
        /// InMeters.
        /// </summary>
        public static Distance? InMeters(double? quantity)
        {
            if (!quantity.HasValue)
            {
                return null;
            }

            return InMeters(quantity.Value);
        }

        public static Distance InKilometers(double quantity)
        {
            return new Distance(quantity * MetersPerKilometer);
        }

        public static Distance InNauticalMiles(double quantity)
        {
            return new Distance(quantity * MetersPerNauticalMile);
        }

        public static Distance InStatuteMiles(double quantity)
        {
            return new Distance(quantity * MetersPerMile);
        }

        public static Distance InYards(double quantity)
        {
            return new Distance(quantity * MetersPerYard);
        }

        public static Distance InFeet(double quantity)
        {
            // 10 ft becomes 3.048 m.
            return new Distance(quantity * MetersPerFoot);
        }

        #region operators

        /// <summary>
        /// Any double is taken as meters, so assigning 5.0 to a Distance means 5 m.
        /// </summary>
        public static implicit operator Distance(double quantity) => InMeters(quantity);

        public static implicit operator double(Distance distance) => distance.meters;

        public static bool operator ==(Distance firstDistance, Distance secondDistance)
        {
            // The tolerance is 0.05 m: 1.00 m and 1.04 m compare equal, 1.00 m and 1.06 m do not.
            return Math.Abs((double)firstDistance - (double)secondDistance) <= EqualityTolerance;
        }

        public static bool operator !=(Distance firstDistance, Distance secondDistance)
        {
            return !(firstDistance == secondDistance);
        }

        #endregion

        public override bool Equals(object obj)
        {
            try
            {
                // Unboxing a null obj throws NullReferenceException, and unboxing another type, a
                // boxed double included, throws InvalidCastException; both are caught and turned
                // into false.
                return (Distance)obj == this;
            }
            catch (InvalidCastException)
            {
                return false;
            }
            catch (NullReferenceException)
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return this.meters.GetHashCode();
        }

        /// <summary>
        /// The label has no leading space, unlike Area and Weight, so 12.5 m prints as "12.5m".
        /// </summary>
        public override string ToString() => BaseUnit.ToString(this.meters, "m");
    }
}
