/*
 * Forwards connected data and the vehicle straight to GaugeConfiguration; the parameterless
 * constructor passes null for both of them.
 */
using DalleVik.Portable.Models.ConnectedVehicle.Telemetry;

namespace DalleVik.Portable.Models.Gauge
{
    public class SlingshotGaugeConfiguration : GaugeConfiguration
    {
        public SlingshotGaugeConfiguration(IConnectedData connectedDataProperties, Vehicle vehicle)
            : base(connectedDataProperties, vehicle)
        {
        }

        public SlingshotGaugeConfiguration()
            : this(null, null)
        {
        }
    }
}
