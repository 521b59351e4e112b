/*
 * Thin subclass handing connected data and the vehicle to GaugeConfiguration; the parameterless
 * constructor supplies null for both arguments.
 */
using DalleVik.Portable.Models.ConnectedVehicle.Telemetry;

namespace DalleVik.Portable.Models.Gauge
{
    public class SnoGaugeConfiguration : GaugeConfiguration
    {
        public SnoGaugeConfiguration(IConnectedData connectedDataProperties, Vehicle vehicle)
            : base(connectedDataProperties, vehicle)
        {
        }

        public SnoGaugeConfiguration()
            : this(null, null)
        {
        }
    }
}
