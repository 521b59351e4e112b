/*
 * Adds a nullable double value and sample figure to TelemetryBase and maps them to the contracts
 * type, with the timestamp taken from the base class's TimestampSeconds.
 */
using Polaris.ConnectedVehicle.Contracts.Telemetry;

namespace DalleVik.Portable.Models.ConnectedVehicle.Telemetry
{
    public class DoubleSampleValueTelemetry : TelemetryBase
    {
        public double? Value { get; set; }
        public double? Samples { get; set; }

        public DoubleSampleTelemetryValueContract ToDto()
        {
            return new DoubleSampleTelemetryValueContract
            {
                Value = Value,
                Timestamp = TimestampSeconds,
                Samples = Samples
            };
        }

        /// <summary>
        /// True only when Value is set; Samples is not checked, so a reading with samples but no
        /// value counts as empty.
        /// </summary>
        public bool HasValue()
        {
            return Value.HasValue;
        }

    }
}
