/*
 * Thin GaugeConfiguration subclass that forwards connected data and the vehicle to the base; the
 * parameterless constructor passes null for both.
 */
using DalleVik.Portable.Models.ConnectedVehicle.Telemetry;

namespace DalleVik.Portable.Models.Gauge
{
    public class OrvGaugeConfiguration : GaugeConfiguration
    {
        public OrvGaugeConfiguration(IConnectedData connectedDataProperties, Vehicle vehicle)
            : base(connectedDataProperties, vehicle)
        {
        }

        public OrvGaugeConfiguration()
            : this(null, null)
        {
        }
    }
}
