/*
 * Describes a geographic search: a center point, an optional radius and a sort order. The radius
 * is shown as the label, and the query sends metersRadius, lat, lon and sort arguments.
 */
using System.Globalization;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.Units;

namespace DalleVik.Portable.Models.Community.Filters
{
    public class LocationFilter : IExploreFilter
    {
        public LocationFilter()
        {
        }

        public LocationFilter(double? radius, GeoCoordinate location, string locationName = null)
        {
            RadiusInMeters = radius;
            Location = location;
            LocationName = locationName;
        }

        public bool IsEnabled { get; set; } = true;
        public string LocationName { get; set; }
        public GeoCoordinate Location { get; set; }
        public bool UseCurrentLocation { get; set; }
        /// <summary>
        /// The default is built from 100 statute miles and read back in meters. A null radius drops
        /// metersRadius and empties the label.
        /// </summary>
        public double? RadiusInMeters { get; set; } = Distance.InStatuteMiles(100).Meters;
        public CommunityItemsSortingEnum SortingOptions { get; set; }

        public string GetDisplayText()
        {
            if (RadiusInMeters.HasValue)
            {
                return UserUnitsConverter.NumberAndUnits(RadiusInMeters.Value, UserUnits.MiKm, "F0");
            }

            return string.Empty;
        }

        public QueryStringCollection GetQueryString()
        {
            var args = new QueryStringCollection();

            if (RadiusInMeters.HasValue) args.Add("metersRadius", RadiusInMeters.Value.ToString(CultureInfo.InvariantCulture));

            // lat and lon are always sent, read from Location, and invariant culture keeps the
            // decimal point.
            args.Add("lat", Location.Latitude.ToString(CultureInfo.InvariantCulture));
            args.Add("lon", Location.Longitude.ToString(CultureInfo.InvariantCulture));
            // Sort is always included, as the enum member name, even when it is left at its
            // default.
            args.Add("sort", SortingOptions.ToString());

            return args;
        }
    }
}
