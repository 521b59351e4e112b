/*
 * Holds a non-negative power as a float in watts, convertible to and from kilocalories per hour.
 * Both factories pass through the private constructor, which throws for negative values, so
 * neither factory accepts a negative amount. Equality allows a 0.05 W difference.
 */
using System;

namespace DalleVik.Portable.Models.Units
{
    public struct Power
    {
        internal const float EqualityTolerance = 0.05f;
        /// <summary>
        /// 1.1622223 W equal 1 kcal/h, so KilocaloriesPerHour divides and InKilocaloriesPerHour
        /// multiplies: 100 kcal/h becomes about 116.22 W.
        /// </summary>
        private const float WattsPerKilocaloriesPerHour = 1.1622223f;
        private readonly float watts;

        private Power(float quantity)
        {
            if (quantity < 0.0f)
            {
                throw new ArgumentOutOfRangeException("quantity", "Quantity cannot be less than zero");
            }

            this.watts = quantity;
        }

        public float Watts => this.watts;

        public float KilocaloriesPerHour => this.watts / WattsPerKilocaloriesPerHour;

        public static Power InWatts(float quantity)
        {
            return new Power(quantity);
        }

        public static Power InKilocaloriesPerHour(float quantity)
        {
            return new Power(quantity * WattsPerKilocaloriesPerHour);
        }

        public static bool operator ==(Power firstPower, Power secondPower)
        {
            // 100.00 W and 100.04 W compare equal.
            return Math.Abs(firstPower.watts - secondPower.watts) <= EqualityTolerance;
        }

        public static bool operator !=(Power firstPower, Power secondPower)
        {
            return !(firstPower == secondPower);
        }

        public override bool Equals(object obj)
        {
            try
            {
                // The is-check comes before the cast, so null or another type yields false.
                return obj is Power && (Power)obj == this;
            }
            catch (InvalidCastException)
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return this.watts.GetHashCode();
        }

        /// <summary>
        /// 116.22 W prints as "116W".
        /// </summary>
        public override string ToString() => BaseUnit.ToString(this.Watts, "W");
    }
}
