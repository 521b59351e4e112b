/*
 * Holds a mass as a float in kilograms, readable in pounds, with factories for both units and an
 * addition operator that sums kilograms. The field is readonly, so operations return new values.
 * Equality allows a 0.05 kg difference; the tolerance is a double while the stored value is a
 * float, so the float difference is widened for the comparison.
 */
using System;

namespace DalleVik.Portable.Models.Units
{
    public struct Weight
    {
        internal const double EqualityTolerance = 0.05;
        private const float PoundsPerKilogram = 2.20462250f;

        private readonly float kilograms;

        private Weight(float quantity)
        {
            this.kilograms = quantity;
        }

        public float Kilograms => this.kilograms;

        /// <summary>
        /// 10 kg × 2.2046225 ≈ 22.05 lb; InPounds divides, so 22.046225 lb comes back as 10 kg.
        /// </summary>
        public float Pounds => this.kilograms * PoundsPerKilogram;

        public static Weight InKilograms(float quantity)
        {
            return new Weight(quantity);
        }

        public static Weight InPounds(float quantity)
        {
            return new Weight(quantity / PoundsPerKilogram);
        }

        public static bool operator ==(Weight firstWeight, Weight secondWeight)
        {
            return Math.Abs(firstWeight.Kilograms - secondWeight.Kilograms) <= EqualityTolerance;
        }

        public static bool operator !=(Weight firstWeight, Weight secondWeight)
        {
            return !(firstWeight == secondWeight);
        }

        public static Weight operator +(Weight firstWeight, Weight secondWeight)
        {
            // Returns a new value: 1.5 kg + 2 kg gives 3.5 kg, and no range check applies to the
            // sum.
            return Weight.InKilograms(firstWeight.Kilograms + secondWeight.Kilograms);
        }

        /// <summary>
        /// Named counterpart of the + operator with the same result.
        /// </summary>
        public static Weight Add(Weight firstWeight, Weight secondWeight)
        {
            return firstWeight + secondWeight;
        }

        public override bool Equals(object obj)
        {
            try
            {
                return obj is Weight && (Weight)obj == this;
            }
            catch (InvalidCastException)
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return this.kilograms.GetHashCode();
        }

        /// <summary>
        /// 72.36 kg prints as "72.4 kg".
        /// </summary>
        public override string ToString() => BaseUnit.ToString(this.kilograms, " kg");
    }
}
