/*
 * Represents a plane angle as a float in radians, built only through the InDegrees, InRadians and
 * InPercentGrade factories, which convert their input to radians once so that every reading
 * (degrees, percent grade, text) is computed from that one field. Equality compares the stored
 * radians exactly, with no tolerance, and the hash uses the same value. Reduce is a separate
 * static helper that works on plain degree values as doubles.
 */
using System;

namespace DalleVik.Portable.Models.Units
{
    public partial struct Angle
    {
        public const float DegreesToRadians = (float)(Math.PI / 180f);
        public const float RadiansToDegrees = (float)(180.0 / Math.PI);

        /// <summary>
        /// Single stored value; every unit reading is derived from it.
        /// </summary>
        private float radians;

        private Angle(float quantity)
        {
            this.radians = quantity;
        }

        public float Degrees
        {
            get => radians * RadiansToDegrees;
            private set => radians = value * DegreesToRadians;
        }

        public float Radians => this.radians;

        /// <summary>
        /// Grade is rise over run times 100, so 45° (π/4 rad) gives tan = 1 and 100 percent, and
        /// values near 90° grow without bound.
        /// </summary>
        public float PercentGrade => (float)Math.Tan(this.radians) * 100f;

        /// <summary>
        /// Folds a degree value into roughly -180..180. C# % keeps the dividend's sign, so 370
        /// gives 10, while -190 stays -190 after % and the next branch adds 360 to give 170.
        /// Exactly ±180 is left as is: 540 becomes 180.
        /// </summary>
        public static double Reduce(double value)
        {
            value %= 360.0;

            if (value < -180.0)
            {
                value += 360.0;
            }
            else if (value > 180.0)
            {
                value -= 360.0;
            }

            return value;
        }

        /// <summary>
        /// Exact float comparison of radians, unlike the tolerance-based equality of the other unit
        /// types, so two angles built from different units can compare unequal after float
        /// rounding.
        /// </summary>
        public static bool operator ==(Angle slope1, Angle slope2) => slope1.radians == slope2.radians;

        public static bool operator !=(Angle slope1, Angle slope2)
        {
            return !(slope1 == slope2);
        }

        public static Angle InDegrees(float quantity)
        {
            return new Angle(quantity * DegreesToRadians);
        }

        public static Angle InRadians(float quantity)
        {
            return new Angle(quantity);
        }

        public static Angle InPercentGrade(float quantity)
        {
            // Inverse of PercentGrade: 100 percent becomes atan(1) = π/4 rad, that is 45°.
            return new Angle((float)Math.Atan(quantity * 0.01f));
        }

        public override int GetHashCode()
        {
            return this.radians.GetHashCode();
        }

        /// <summary>
        /// Printed in degrees via BaseUnit, so 45° shows as "45.0°".
        /// </summary>
        public override string ToString() => BaseUnit.ToString(this.Degrees, "°");
    }
}
