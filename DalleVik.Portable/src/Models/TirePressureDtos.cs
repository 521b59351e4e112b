/*
 * Copies per-wheel tire pressures and low-pressure flags between the vehicle models and the form
 * sent with vehicle data. Every wheel position is nullable, and a position with no value stays
 * null in both directions.
 */
namespace DalleVik.Portable.Models
{
    /// <summary>Tire pressures as sent with the vehicle data; a null model gives an empty DTO.</summary>
    public class TirePressuresDto
    {
        public TirePressuresDto()
        {
        }

        /// <summary>
        /// The ?. operator lets a null model produce a DTO whose members are all null.
        /// </summary>
        public TirePressuresDto(TirePressures model)
        {
            Front = model?.Front;
            FrontLeft = model?.FrontLeft;
            FrontRight = model?.FrontRight;
            Rear = model?.Rear;
            RearLeft = model?.RearLeft;
            RearRight = model?.RearRight;
        }

        public double? Front { get; set; }
        public double? FrontLeft { get; set; }
        public double? FrontRight { get; set; }
        public double? Rear { get; set; }
        public double? RearLeft { get; set; }
        public double? RearRight { get; set; }

        /// <summary>
        /// Builds a new model on each call; nothing is shared because every member is a nullable
        /// value.
        /// </summary>
        public TirePressures ToModel()
        {
            return new TirePressures { Front = Front, FrontLeft = FrontLeft, FrontRight = FrontRight, Rear = Rear, RearLeft = RearLeft, RearRight = RearRight };
        }
    }

    /// <summary>
    /// Follows the TirePressuresDto pattern with flags in place of pressures; a null model again
    /// gives all nulls.
    /// </summary>
    public class TirePressureLowIndicatorsDto
    {
        public TirePressureLowIndicatorsDto()
        {
        }

        public TirePressureLowIndicatorsDto(TirePressureLowIndicators model)
        {
            Front = model?.Front;
            FrontLeft = model?.FrontLeft;
            FrontRight = model?.FrontRight;
            Rear = model?.Rear;
            RearLeft = model?.RearLeft;
            RearRight = model?.RearRight;
        }

        public bool? Front { get; set; }
        public bool? FrontLeft { get; set; }
        public bool? FrontRight { get; set; }
        public bool? Rear { get; set; }
        public bool? RearLeft { get; set; }
        public bool? RearRight { get; set; }

        public TirePressureLowIndicators ToModel()
        {
            return new TirePressureLowIndicators { Front = Front, FrontLeft = FrontLeft, FrontRight = FrontRight, Rear = Rear, RearLeft = RearLeft, RearRight = RearRight };
        }
    }
}
