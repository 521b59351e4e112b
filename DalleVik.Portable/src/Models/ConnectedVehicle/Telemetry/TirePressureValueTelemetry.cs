/*
 * Tire pressure telemetry with per-axle and per-wheel readings, any of which may be absent,
 * convertible to the contract type.
 */
using Polaris.ConnectedVehicle.Contracts;
using Polaris.ConnectedVehicle.Contracts.Telemetry;

namespace DalleVik.Portable.Models.ConnectedVehicle.Telemetry
{
    public class TirePressureValueTelemetry : TelemetryBase
    {

        #region Public Properties

        public double? Front { get; set; }

        public double? FrontLeft { get; set; }

        public double? FrontRight { get; set; }

        public double? Rear { get; set; }

        public double? RearLeft { get; set; }

        public double? RearRight { get; set; }

        #endregion

        public double? GetFrontPressure()
        {
            // Falls back from the axle value to the left wheel, then the right. E.g. Front null,
            // FrontLeft 32 and FrontRight 30 give 32.
            return Front ?? FrontLeft ?? FrontRight;
        }

        public double? GetRearPressure()
        {
            return Rear ?? RearLeft ?? RearRight;
        }

        /// <summary>
        /// Carries TimestampSeconds, not TimestampUTCDateTime, so a reading stamped only by date
        /// goes out with a null timestamp.
        /// </summary>
        public TirePressureTelemetryValueContract ToDto()
        {
            return new TirePressureTelemetryValueContract
            {
                Front = Front,
                FrontLeft = FrontLeft,
                FrontRight = FrontRight,
                Rear = Rear,
                RearLeft = RearLeft,
                RearRight = RearRight,
                Timestamp = TimestampSeconds
            };
        }

        public bool HasValue()
        {
            // True as soon as any one of the six readings is present.
            if (!Front.HasValue && !FrontLeft.HasValue && !FrontRight.HasValue && !Rear.HasValue && !RearLeft.HasValue && !RearRight.HasValue)
            {
                return false;
            }

            return true;
        }
    }
}
