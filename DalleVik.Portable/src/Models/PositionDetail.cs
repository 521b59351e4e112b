/*
 * Carries one location fix with optional heading, accuracies and time. It converts to a
 * GeoCoordinate using latitude and longitude alone, and it prints itself as a single line of text.
 */
using System;

namespace DalleVik.Portable.Models
{
    public class PositionDetail : ILatLon
    {
        private double latitude;
        private double longitude;
        private double? heading;
        private double? horzAccuracy;
        private double? vertAccuracy;
        private long? timestamp;
        private DateTime? dateTime;

        public double Latitude { get { return latitude; } set { latitude = value; } }
        public double Longitude { get { return longitude; } set { longitude = value; } }
        public double Elevation { get; set; }
        public double? Heading { get { return heading; } set { heading = value; } }
        public double? HorzAccuracy { get { return horzAccuracy; } set { horzAccuracy = value; } }
        public double? VertAccuracy { get { return vertAccuracy; } set { vertAccuracy = value; } }
        public long? Timestamp { get { return timestamp; } set { timestamp = value; } }
        public DateTime? DateTime { get { return dateTime; } set { dateTime = value; } }

        /// <summary>
        /// Callers compare a missing fix with the (0,0) location.
        /// </summary>
        public static implicit operator GeoCoordinate(PositionDetail detail) => detail == null ? default(GeoCoordinate) : new GeoCoordinate(detail.Latitude, detail.Longitude);

        public override string ToString()
        {
            // The DateTime property hides the type name inside this class, so the type needs its
            // System qualifier. Local time now is the fallback when no fix time is set, so
            // repeated calls can print different times.
            String timeText = System.DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");

            if (DateTime != null)
                timeText = DateTime.Value.ToString("dd.MM.yyyy HH:mm:ss");

            // Null values print as empty fields, and numbers follow the current culture, so a
            // latitude of 59.9 prints as 59.900000 or 59,900000.
            var resultText = String.Format("{0:F6} {1:F6}, {2:F6}, {3:F6}, {4:F6}, {5}, {6}", Latitude, Longitude, Heading, HorzAccuracy, VertAccuracy,
                                           Timestamp, timeText);
            return resultText;
        }
    }
}
