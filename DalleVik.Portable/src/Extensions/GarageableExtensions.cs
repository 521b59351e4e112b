using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Gauge;

namespace DalleVik.Portable.Extensions
{
    public static class GarageableExtensions
    {
        /// <summary>
        /// Equipment reporting generator data has the generator layout; a vehicle's comes from its class code, else its
        /// vehicle type.
        /// </summary>
        public static GaugeConfigurationType? GetGaugeConfigurationType(this IGarageable garageable)
        {
            if (garageable?.ConnectedDataProperties is ConnectedGeneratorData)
                return GaugeConfigurationType.GEN;
            return garageable?.ClassCode?.GetGaugeConfiguration() ?? (garageable as Vehicle)?.VehicleType?.GetGaugeConfiguration();
        }

        public static GaugeConfiguration GetGaugeConfiguration(this IGarageable garageable)
        {
            var data = garageable.ConnectedDataProperties;
            var vehicle = garageable as Vehicle;
            switch (garageable.GaugeConfigurationType ?? garageable.GetGaugeConfigurationType())
            {
                case GaugeConfigurationType.ORV: return new OrvGaugeConfiguration(data, vehicle);
                case GaugeConfigurationType.IND: return new MotorcycleGaugeConfiguration(data, vehicle);
                case GaugeConfigurationType.SLG: return new SlingshotGaugeConfiguration(data, vehicle);
                case GaugeConfigurationType.EV: return new EvGaugeConfiguration(data, vehicle);
                case GaugeConfigurationType.SNO: return new SnoGaugeConfiguration(data, vehicle);
                case GaugeConfigurationType.GEN: return new GeneratorGaugeConfiguration(data);
                default: return null;
            }
        }
    }
}
