/*
 * Gauge configuration that forwards connected data to GaugeConfiguration with no vehicle; the
 * parameterless form passes null for both.
 */
using DalleVik.Portable.Models.ConnectedVehicle.Telemetry;

namespace DalleVik.Portable.Models.Gauge
{
    public class GeneratorGaugeConfiguration : GaugeConfiguration
    {
        public GeneratorGaugeConfiguration(IConnectedData connectedDataProperties)
            : base(connectedDataProperties, null)
        {
        }

        public GeneratorGaugeConfiguration()
            : this(null)
        {
        }
    }
}
