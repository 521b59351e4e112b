/*
 * Maps a telemetry reading to a display colour through seven named bands, identified by
 * HealthValueKey. GetColor tests the high bands, then the low bands, using inclusive comparisons,
 * and falls back to Ok's colour. MaxValue and MinValue give the ends of the scale.
 */
using Newtonsoft.Json;
using Xamarin.Forms;

namespace DalleVik.Portable.Models
{
    public class VehicleHealthThreshold
    {
        public string HealthValueKey { get; set; }
        public VehicleHealthRating Max { get; set; }
        public VehicleHealthRating VeryHigh { get; set; }
        public VehicleHealthRating High { get; set; }
        public VehicleHealthRating Ok { get; set; }
        public VehicleHealthRating Low { get; set; }
        public VehicleHealthRating VeryLow { get; set; }
        public VehicleHealthRating Min { get; set; }

        [JsonIgnore]
        public float? MaxValue => Max == null ? 100 : (float?)Max?.Value;
        [JsonIgnore]
        public float? MinValue => Min == null ? 0 : (float?)Min?.Value;

        /// <summary>
        /// Example with VeryHigh 90, High 75, Low 20, VeryLow 10: 90 gives VeryHigh's colour, 80
        /// High's, 15 Low's, 10 VeryLow's and 50 Ok's. Because high bands are tested first, a value
        /// matching both a high and a low band gets the high colour.
        /// </summary>
        public Color GetColor(float? telemetryValue)
        {
            if (!telemetryValue.HasValue)
                return Color.Transparent;

            // High bands are checked from the top down and low bands from the bottom up, so a value at
            // or above VeryHigh never gets High's colour, nor one at or below VeryLow Low's. Bands with
            // a null Value are skipped.
            if (CheckGreaterThanRange(telemetryValue.Value, VeryHigh?.Value))
            {
                return Color.FromHex(VeryHigh.Color);
            }
            if (CheckGreaterThanRange(telemetryValue.Value, High?.Value))
            {
                return Color.FromHex(High.Color);
            }
            if (CheckLessThanRange(telemetryValue.Value, VeryLow?.Value))
            {
                return Color.FromHex(VeryLow.Color);
            }
            if (CheckLessThanRange(telemetryValue.Value, Low?.Value))
            {
                return Color.FromHex(Low.Color);
            }
            // If Ok has no colour, readings between the bands come out transparent, as does a
            // missing reading.
            if (Ok?.Color != null)
            {
                return Color.FromHex(Ok.Color);
            }
            return Color.Transparent;
        }

        bool CheckLessThanRange(double telemetryValue, double? threshold)
        {
            if (threshold == null)
                return false;

            // Inclusive, so a reading equal to the threshold belongs to that band.
            return telemetryValue <= threshold;
        }

        bool CheckGreaterThanRange(double telemetryValue, double? threshold)
        {
            if (threshold == null)
                return false;

            return telemetryValue >= threshold;
        }
    }
}
