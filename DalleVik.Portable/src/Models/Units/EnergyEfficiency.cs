/*
 * Holds an energy consumption rate as a float in kilowatt-hours per kilometer. The factories
 * convert watt-hour and per-mile inputs into that unit and the getters convert back. Per-mile
 * readings multiply by 1.60934 km per mile, watt-hour readings multiply by 1000, and
 * WattHourPerMile chains both. Equality, through Equals or the operators, allows a 0.00001
 * difference in kWh per km, and the hash uses the stored value.
 */
using System;

namespace DalleVik.Portable.Models.Units
{
    public struct EnergyEfficiency
    {
        public const float EqualityTolerance = 0.00001f;
        private const float KilometersPerMile = 1.6093400f;
        private const float WattsPerKiloWatts = 1000f;

        public float KiloWattHourPerKilometer
        {
            get;
            private set;
        }

        /// <summary>
        /// Consumption per distance grows with the longer distance: 0.2 kWh/km gives 0.2 × 1.60934
        /// ≈ 0.3219 kWh/mi.
        /// </summary>
        public float KiloWattHourPerMile => this.KiloWattHourPerKilometer * KilometersPerMile;

        public float WattHourPerKilometer => this.KiloWattHourPerKilometer * WattsPerKiloWatts;

        /// <summary>
        /// Built on WattHourPerKilometer: 0.2 kWh/km → 200 Wh/km → about 321.87 Wh/mi.
        /// </summary>
        public float WattHourPerMile => this.WattHourPerKilometer * KilometersPerMile;

        private EnergyEfficiency(float kwhPerKm)
        {
            this.KiloWattHourPerKilometer = kwhPerKm;
        }

        public override bool Equals(object obj)
        {
            // The type check comes before the cast, so null and other types return false.
            if (obj is EnergyEfficiency)
            {
                EnergyEfficiency energyEfficiency = (EnergyEfficiency)obj;

                return this == energyEfficiency;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return this.KiloWattHourPerKilometer.GetHashCode();
        }

        public static EnergyEfficiency InKiloWattHourPerKilometer(float kwhPerKm)
        {
            return new EnergyEfficiency(kwhPerKm);
        }

        public static EnergyEfficiency InKiloWattHourPerMile(float kwhPerMi)
        {
            return new EnergyEfficiency(kwhPerMi / KilometersPerMile);
        }

        public static EnergyEfficiency InWattHourPerKilometer(float whPerKm)
        {
            return new EnergyEfficiency(whPerKm / WattsPerKiloWatts);
        }

        /// <summary>
        /// Converts to Wh/km first, and InWattHourPerKilometer then divides by 1000: 321.868 Wh/mi
        /// → 200 Wh/km → 0.2 kWh/km.
        /// </summary>
        public static EnergyEfficiency InWattHourPerMile(float whPerMi)
        {
            return InWattHourPerKilometer(whPerMi / KilometersPerMile);
        }

        public static bool operator ==(EnergyEfficiency first, EnergyEfficiency second)
        {
            // The tolerance is in kWh/km, so 0.20000 and 0.200009 compare equal.
            return (Math.Abs(first.KiloWattHourPerKilometer - second.KiloWattHourPerKilometer) <= EqualityTolerance);
        }

        public static bool operator !=(EnergyEfficiency first, EnergyEfficiency second)
        {
            return !(first == second);
        }
    }
}
