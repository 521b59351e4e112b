/*
 * A single typed telemetry value with its timestamp.
 */
using Polaris.ConnectedVehicle.Contracts;
using Polaris.ConnectedVehicle.Contracts.Telemetry;

namespace DalleVik.Portable.Models.ConnectedVehicle.Telemetry
{
    public class ValueTelemetry<T> : TelemetryBase
    {
        #region Public Properties

        public T Value { get; set; }

        #endregion

        public TelemetryValueContract<T> ToDto()
        {
            return new TelemetryValueContract<T>  
            {
                Value = Value,
                Timestamp = TimestampSeconds
            };
        }

        public bool HasValue()
        {
            var val = Value;
            // A value equal to default(T) counts as absent, so a reading of 0.0 or false reports
            // false just like null.
            return val != null && !val.Equals(default(T));
        }
    }
}
