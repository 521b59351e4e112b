/*
 * Holds a non-negative area as a double in square meters. Each factory multiplies its input by a
 * per-unit square-meter constant and each getter divides by it, so a conversion between any two
 * units goes through square meters. The private constructor rejects negative values, which means
 * the factories and the implicit conversion from double throw for them too. The implicit
 * conversion back to double lets the equality operators subtract two areas directly, and equality
 * uses a 0.05 square meter tolerance.
 */
using System;

namespace DalleVik.Portable.Models.Units
{
    public struct Area
    {
        internal const double EqualityTolerance = 0.05;
        internal const double SquareMetersPerSquareFoot = 0.09290304;
        internal const double SquareMetersPerAcre = 4046.8564224;
        /// <summary>
        /// A hectare is 1,000,000 / 100 = 10,000 square meters; a const may refer to a const
        /// declared further down.
        /// </summary>
        internal const double SquareMetersPerHectare = SquareMetersPerSquareKilometer / 100;
        internal const double SquareMetersPerSquareMile = 2589988.110336;
        internal const double SquareMetersPerSquareKilometer = 1000000;

        private Area(double squareMeters)
        {
            // Negative input throws without a message, so InAcres(-1) and an implicit conversion
            // from -1.0 both fail here.
            if (squareMeters < 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            this.SquareMeters = squareMeters;
        }

        public double SquareMeters { get; private set; }

        public double SquareKilometers => this.SquareMeters / SquareMetersPerSquareKilometer;

        public double SquareMiles => this.SquareMeters / SquareMetersPerSquareMile;

        public double Acres => this.SquareMeters / SquareMetersPerAcre;

        public double Hectares => this.SquareMeters / SquareMetersPerHectare;

        public double SquareFeet => this.SquareMeters / SquareMetersPerSquareFoot;

        public static Area InSquareMeters(double squareMeters) => new Area(squareMeters);
        public static Area InSquareKilometers(double squareKilometers) => new Area(squareKilometers * SquareMetersPerSquareKilometer);
        public static Area InSquareMiles(double squareMiles) => new Area(squareMiles * SquareMetersPerSquareMile);
        public static Area InAcres(double acres) => new Area(acres * SquareMetersPerAcre);
        public static Area InHectares(double hectares) => new Area(hectares * SquareMetersPerHectare);
        public static Area InSquareFeet(double squareFeet) => new Area(squareFeet * SquareMetersPerSquareFoot);

        #region operators

        public static implicit operator Area(double quantity) => InSquareMeters(quantity);

        public static implicit operator double(Area area) => area.SquareMeters;

        public static bool operator ==(Area firstArea, Area secondArea)
        {
            // Both operands convert implicitly to double, so this subtracts square meters: 100.00
            // and 100.04 compare equal, 100.00 and 100.06 do not.
            return Math.Abs(firstArea - secondArea) <= EqualityTolerance;
        }

        public static bool operator !=(Area firstArea, Area secondArea)
        {
            return !(firstArea == secondArea);
        }

        #endregion

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Unboxing object to Area throws InvalidCastException for any other boxed type, a
            // boxed double included, because user-defined conversions do not apply to an unbox;
            // that exception is turned into false.
            try
            {
                return (Area)obj == this;
            }
            catch (InvalidCastException)
            {
                return false;
            }
        }

        public override int GetHashCode() => this.SquareMeters.GetHashCode();

        /// <summary>
        /// Formats square meters via BaseUnit, so 1234.4 becomes "1234 sq m".
        /// </summary>
        public override string ToString() => BaseUnit.ToString(this.SquareMeters, " sq m");
    }
}
