/*
 * Holds a pressure as a double in kilopascals. It is read in kPa or PSI and converts to and from
 * double, where the double is taken as kPa. Equality subtracts the two values through that
 * implicit conversion and allows a 0.5 kPa difference, a wider band than the other unit types use.
 */
using System;

namespace DalleVik.Portable.Models.Units
{
    public struct Pressure
    {
        internal const double EqualityTolerance = 0.5;
        /// <summary>
        /// 100 kPa × 0.145038 = 14.5038 psi; InPSI divides, so 14.5038 psi comes back as 100 kPa.
        /// </summary>
        internal const double PsiPerKpa = 0.145038;

        private double kPa;

        private Pressure(double quantityKpa)
        {
            this.kPa = quantityKpa;
        }

        public double PSI => this.kPa * PsiPerKpa;

        public double Kpa { get => this.kPa; private set => this.kPa = value; }

        public static Pressure InPSI(double quantity)
        {
            return new Pressure(quantity / PsiPerKpa);
        }

        public static Pressure InKpa(double quantity)
        {
            return new Pressure(quantity);
        }

        #region operators

        public static implicit operator Pressure(double quantity) => InKpa(quantity);

        public static implicit operator double(Pressure pressure) => pressure.Kpa;

        public static bool operator ==(Pressure first, Pressure second)
        {
            // Both operands convert to double kPa: 200.0 and 200.4 compare equal, 200.0 and 200.6
            // do not.
            return Math.Abs(first - second) <= EqualityTolerance;
        }

        public static bool operator !=(Pressure first, Pressure second)
        {
            return !(first == second);
        }

        #endregion

        public override bool Equals(object obj)
        {
            try
            {
                // The pattern match handles null and other types before the operator runs.
                return obj is Pressure other && other == this;
            }
            catch (InvalidCastException)
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return this.kPa.GetHashCode();
        }

        /// <summary>
        /// 220.6 kPa prints as "221kPa".
        /// </summary>
        public override string ToString() => BaseUnit.ToString(this.kPa, "kPa");
    }
}
