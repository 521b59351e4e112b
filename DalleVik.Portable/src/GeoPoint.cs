/*
 * Holds one reading with optional longitude, latitude, altitude and timestamp, plus a validity
 * check and a readable text form.
 */
namespace DalleVik.Portable
{
    public class GeoPoint
    {
        public double? Longitude { get; set; }
        public double? Latitude { get; set; }
        public double? Altitude { get; set; }
        public double? LocationTimestamp { get; set; }

        /// <summary>
        /// Altitude is optional: a point is valid once longitude, latitude and timestamp all have
        /// values.
        /// </summary>
        public bool IsValid()
        {
            return Longitude.HasValue && Latitude.HasValue && LocationTimestamp .HasValue;
        }

        public override string ToString()
        {
            return string.Format("Lat={0}, Lon={1}, Alt={2}, Time={3}", this.Latitude, this.Longitude, this.Altitude, this.LocationTimestamp);
        }
    }
}
