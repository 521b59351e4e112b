/*
 * Holds a geographic point with optional elevation and converts it to and from tile space, where
 * Normalize and Denormalize undo each other up to rounding inside the clamped latitude range.
 * Address is a flat set of address parts; for each pair of alternatives its formatted text uses
 * the first one that is not null.
 */
using System;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models
{
    /// <summary>
    /// A latitude/longitude in degrees. Normalize/Denormalize map it to and from the Web Mercator square (0..1 on each axis,
    /// origin at the north-west corner) that map tiles use.
    /// </summary>
    public class Position : ILatLon
    {
        public Position()
        {
        }

        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public Position(double latitude, double longitude, double elevation) : this(latitude, longitude)
        {
            Elevation = elevation;
        }

        /// <summary>
        /// Also copies the elevation, which the two-argument constructor would leave at zero.
        /// </summary>
        public Position(ILatLon other) : this(other.Latitude, other.Longitude)
        {
            Elevation = other.Elevation;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Elevation { get; set; }

        public static PointD Normalize(ILatLon position)
        {
            // Latitude is clamped to ±85.05112878, where the Mercator y reaches exactly 0 and 1;
            // without the clamp, latitudes near the poles push y far outside 0..1.
            var lat = Math.Max(-85.05112878, Math.Min(85.05112878, position.Latitude)) * Math.PI / 180;
            // x runs linearly from 0 at longitude -180 to 1 at 180, and longitude is not clamped,
            // so 190 gives x above 1. Example: (0, 0) gives tan 0 + 1/cos 0 = 1 and log 1 = 0, so
            // y = 0.5 and the point is (0.5, 0.5); northern latitudes give y below 0.5.
            return new PointD((position.Longitude + 180) / 360, (1 - Math.Log(Math.Tan(lat) + 1 / Math.Cos(lat)) / Math.PI) / 2);
        }

        public static Position Denormalize(double x, double y)
        {
            // Reverses Normalize: y = 0.5 gives sinh(0) = 0 and latitude 0, and x = 0.75 gives
            // longitude 90. Elevation stays 0.
            return new Position(Math.Atan(Math.Sinh(Math.PI * (1 - 2 * y))) * 180 / Math.PI, x * 360 - 180);
        }

        public override string ToString() => $"{Latitude}, {Longitude}";
    }

    public class Address
    {
        public string Street { get; set; }
        public string HouseNumberAndStreet { get; set; }
        public string Block { get; set; }
        public string CHome { get; set; }
        public string Oaza { get; set; }
        public string Poi { get; set; }
        public string Place { get; set; }
        public string Neighborhood { get; set; }
        public string Locality { get; set; }
        public string District { get; set; }
        public string City { get; set; }
        public string County { get; set; }
        public string Prefecture { get; set; }
        public string Region { get; set; }
        public string RegionCode { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }

        /// <summary>
        /// "street, city, state postal code, country" with the empty parts left out.
        /// </summary>
        [JsonIgnore]
        public string AddressFormatted
        {
            get
            {
                // ?? falls back only on null, so an empty State hides Region; Join then drops that
                // blank part. Example: State null, Region "ON", PostalCode "X1" gives "ON X1".
                var region = Join(" ", State ?? Region, PostalCode ?? ZipCode);
                // When every part is blank the result is an empty string, not null.
                return Join(", ", Street ?? HouseNumberAndStreet, City ?? Locality, region, Country);
            }
        }

        [JsonIgnore]
        public string AddressUrlFormatted => Uri.EscapeDataString(AddressFormatted);

        /// <summary>
        /// This is a shallow copy, but every field is a string, so changing the copy's properties
        /// leaves the original untouched.
        /// </summary>
        public Address Clone() => (Address)MemberwiseClone();

        static string Join(string separator, params string[] parts) => string.Join(separator, Array.FindAll(parts, p => !string.IsNullOrWhiteSpace(p)));
    }
}
