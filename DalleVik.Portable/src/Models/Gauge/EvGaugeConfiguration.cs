/*
 * Gauge configuration subtype adding no members of its own; the parameterless constructor passes
 * null connected data and a null vehicle to the base constructor.
 */
using Newtonsoft.Json.Linq;

namespace DalleVik.Portable.Models.Gauge
{
    public class EvGaugeConfiguration : GaugeConfiguration
    {
        public EvGaugeConfiguration(IConnectedData connectedDataProperties, Vehicle vehicle) : base(connectedDataProperties, vehicle)
        {
        }

        public EvGaugeConfiguration() : this(null, null)
        {
        }
    }
}
