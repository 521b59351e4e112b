/*
 * Pairs a latitude and longitude with a time, and converts to and from GeoPoint, with times held
 * as Unix milliseconds via SyncTime. Elevation is always 0 and ToGeoPoint writes altitude 0, so
 * height is lost on a round trip. Equality ignores Time and treats two positions as equal when
 * both coordinates differ by less than 0.0001 degrees.
 */
using System;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Portable
{
    public class TimedPosition : IEquatable<TimedPosition>, ILatLon
    {
        public const double MaxDecimalDegreeAccuracy = 0.0001;

        public TimedPosition()
        {
        }

        public TimedPosition(GeoPoint point)
        {
            // Calling Value on a null latitude or longitude throws. A missing timestamp becomes 0
            // before SyncTime converts it.
            Longitude = point.Longitude.Value;
            Latitude = point.Latitude.Value;
            Time = SyncTime.FromUnixMilliseconds(point.LocationTimestamp.GetValueOrDefault());
        }

        public TimedPosition(double latitude, double longitude, DateTime time)
        {
            Longitude = longitude;
            Latitude = latitude;
            Time = time;
        }

        public TimedPosition(ILatLon position, DateTime time)
        {
            Longitude = position.Longitude;
            Latitude = position.Latitude;
            Time = time;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Elevation
        {
            get
            {
                return 0;
            }
        }

        public DateTime Time { get; set; }

        public GeoPoint ToGeoPoint()
        {
            return new GeoPoint
            {
                Latitude = Latitude,
                Longitude = Longitude,
                Altitude = 0,
                LocationTimestamp = SyncTime.ToUnixMilliseconds(Time)
            };
        }

        /// <summary>
        /// For example, latitudes 10.00000 and 10.00005 compare equal, while 10.00000 and 10.00015
        /// do not, provided the longitudes are also within range.
        /// </summary>
        public bool Equals(TimedPosition other)
        {
            return other != null
                && Math.Abs(Latitude - other.Latitude) < MaxDecimalDegreeAccuracy
                && Math.Abs(Longitude - other.Longitude) < MaxDecimalDegreeAccuracy;
        }
    }
}
