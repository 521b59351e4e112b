/*
 * Extension methods that turn the telemetry service's contract types into the app's telemetry
 * models. There is one overload per reading shape: a generic single value, a value with samples,
 * and tire pressures per wheel. Each overload copies fields one to one and puts Timestamp into
 * TimestampSeconds.
 */
using DalleVik.Portable.Models.ConnectedVehicle.Telemetry;
using Polaris.ConnectedVehicle.Contracts.Telemetry;

namespace DalleVik.Portable.Models.ConnectedVehicle.Contract
{
    /// <summary>Maps the service's telemetry readings to the app's; the reverse of each model's ToDto.</summary>
    public static class TelemetryContractExtensions
    {
        /// <summary>
        /// dto is dereferenced directly, so calling this on null throws NullReferenceException.
        /// </summary>
        public static ValueTelemetry<T> ToModel<T>(this TelemetryValueContract<T> dto)
        {
            return new ValueTelemetry<T> { Value = dto.Value, TimestampSeconds = dto.Timestamp };
        }

        public static DoubleSampleValueTelemetry ToModel(this DoubleSampleTelemetryValueContract dto)
        {
            return new DoubleSampleValueTelemetry { Value = dto.Value, Samples = dto.Samples, TimestampSeconds = dto.Timestamp };
        }

        public static TirePressureValueTelemetry ToModel(this TirePressureTelemetryValueContract dto)
        {
            // All six wheel positions are copied, both the single front and rear values and the
            // left and right ones, whichever the contract fills.
            return new TirePressureValueTelemetry
            {
                Front = dto.Front,
                FrontLeft = dto.FrontLeft,
                FrontRight = dto.FrontRight,
                Rear = dto.Rear,
                RearLeft = dto.RearLeft,
                RearRight = dto.RearRight,
                TimestampSeconds = dto.Timestamp
            };
        }
    }
}
