/*
 * Contracts for telemetry readings: a generic value, a double with Samples, and tire pressures by
 * wheel position. Each has an optional Timestamp. Every field except the generic Value is
 * nullable, so a reading can leave any of them out.
 */
namespace Polaris.ConnectedVehicle.Contracts.Telemetry
{
    /// <summary>A reading; Timestamp is in Unix seconds.</summary>
    public class TelemetryValueContract<T>
    {
        public T Value { get; set; }
        public long? Timestamp { get; set; }
    }

    public class DoubleSampleTelemetryValueContract
    {
        public double? Value { get; set; }
        public double? Samples { get; set; }
        public long? Timestamp { get; set; }
    }

    public class TirePressureTelemetryValueContract
    {
        public double? Front { get; set; }
        public double? FrontLeft { get; set; }
        public double? FrontRight { get; set; }
        public double? Rear { get; set; }
        public double? RearLeft { get; set; }
        public double? RearRight { get; set; }
        public long? Timestamp { get; set; }
    }
}
