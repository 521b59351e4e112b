/*
 * Keeps a temperature as one float in Celsius. The factories convert their input to Celsius once,
 * and Fahrenheit is worked out again on each read. Comparison goes through == with a 0.05 °C
 * tolerance, and Equals reuses it after a type check. ToString hands the Celsius value to
 * BaseUnit.ToString.
 */
using System;
using Xamarin.Forms;

namespace DalleVik.Portable.Models.Units
{
    /// <summary>
    /// Stored in Celsius, with Fahrenheit = C × 1.8 + 32. Example: 100 °C reads as 212 °F.
    /// </summary>
    public struct Temperature
    {
        internal const float EqualityTolerance = 0.05f;
        /// <summary>
        /// The f suffixes make this float division, giving 1.8; plain 9 / 5 would be integer
        /// division and give 1.
        /// </summary>
        private const float C2FFactor = 9f / 5f;
        private const float C2FOffset = 32.0f;
        private readonly float celsius;

        private Temperature(float quantity)
        {
            this.celsius = quantity;
        }

        public float Celsius => this.celsius;

        public float Fahrenheit => this.celsius * C2FFactor + C2FOffset;

        public static Temperature InCelsius(float quantity)
        {
            return new Temperature(quantity);
        }

        public static Temperature InFahrenheit(float quantity)
        {
            // This inverts the formula: 98.6 °F gives 37 °C.
            return new Temperature((quantity - C2FOffset) / C2FFactor);
        }

        public static bool operator ==(Temperature firsttemperature, Temperature secondtemperature)
        {
            // Two temperatures are equal when they are within 0.05 °C of each other.
            return Math.Abs(firsttemperature.celsius - secondtemperature.celsius) <= EqualityTolerance;
        }

        public static bool operator !=(Temperature firsttemperature, Temperature secondtemperature)
        {
            return !(firsttemperature == secondtemperature);
        }

        public override bool Equals(object obj)
{
            try
            {
                // The is test returns false for null and for any other boxed type, so only a boxed
                // Temperature reaches the cast.
                return obj is Temperature && (Temperature)obj == this;
            }
            catch (InvalidCastException)
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return this.celsius.GetHashCode();
        }

        /// <summary>
        /// Prints the Celsius value even for temperatures made with InFahrenheit.
        /// </summary>
        public override string ToString() => BaseUnit.ToString(this.celsius, "°C");
    }
}
