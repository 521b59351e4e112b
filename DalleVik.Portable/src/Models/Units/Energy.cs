/*
 * Holds an energy amount as a float in joules. It is read back in joules or kilocalories and
 * created through factories that scale their input into the joules field. Two values are equal
 * when they differ by at most 0.00001 J. Text comes from ToString(string), which formats through
 * BaseUnit and picks the label from the format argument.
 */
using System;

namespace DalleVik.Portable.Models.Units
{
    public struct Energy
    {
        internal const float EqualityTolerance = 0.00001f;
        /// <summary>
        /// 4184 J make 1 kcal, so Kilocalories of 8368 J is 2.
        /// </summary>
        private const float JoulesPerKilocalorie = 4184f;
        private const float KilometersPerMile = 1.609344f;
        private const float KiloWatthoursPerKilometerMile = 1000f;

        private readonly float joules;

        private Energy(float quantity)
        {
            this.joules = quantity;
        }

        public float Joules => this.joules;

        public float Kilocalories => this.joules / JoulesPerKilocalorie;

        public static Energy InJoules(float quantity)
        {
            return new Energy(quantity);
        }

        public static Energy InKilocalories(float quantity)
        {
            return new Energy(quantity * JoulesPerKilocalorie);
        }

        /// <summary>
        /// Divides by 1.609344 and then by 1000, and stores the result as joules: an input of
        /// 1609.344 is stored as 1 J.
        /// </summary>
        public static Energy InKiloWatthourPerMile(float quantity)
        {
            return new Energy((quantity / KilometersPerMile) / KiloWatthoursPerKilometerMile);
        }

        /// <summary>
        /// Divides by 1000 and stores the result as joules: 2000 in gives 2 J.
        /// </summary>
        public static Energy InKiloWatthourPerKilometer(float quantity)
        {
            return new Energy(quantity / KiloWatthoursPerKilometerMile);
        }

        public static bool operator ==(Energy firstEnergy, Energy secondEnergy)
        {
            return Math.Abs(firstEnergy.joules - secondEnergy.joules) <= EqualityTolerance;
        }

        public static bool operator !=(Energy firstEnergy, Energy secondEnergy)
        {
            return !(firstEnergy == secondEnergy);
        }

        public override bool Equals(object obj)
        {
            try
            {
                // The is-check runs first, so null or another type returns false before any cast.
                return obj is Energy && (Energy)obj == this;
            }
            catch (InvalidCastException)
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return this.joules.GetHashCode();
        }

        public string ToString(string format)
        {
            string unitLabel = string.Empty;

            // Only the exact, case-sensitive string "KWH" drops the label; any other format, null
            // included, gives "J". The number printed is the joules field in every case.
            if (format != "KWH")
            {
                unitLabel = "J";
            }

            return BaseUnit.ToString(this.joules, unitLabel);
        }
    }
}
