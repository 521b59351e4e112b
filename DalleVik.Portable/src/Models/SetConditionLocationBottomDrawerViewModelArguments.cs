/*
 * Carries a rating, a comment, an optional coordinate and a map view model to the drawer that
 * places a condition on the map.
 */
using DalleVik.Portable.Map.Mapbox;

namespace DalleVik.Portable.Models
{
    public class SetConditionLocationBottomDrawerViewModelArguments
    {
        public SetConditionLocationBottomDrawerViewModelArguments() { }

        /// <summary>
        /// This form leaves Coordinate and Mapbox null; only the four-argument form supplies them.
        /// </summary>
        public SetConditionLocationBottomDrawerViewModelArguments(int? rating, string comment)
        {
            Rating = rating;
            Comment = comment;
        }

        /// <summary>
        /// Rating and Coordinate are nullable, so a caller can pass null for either one.
        /// </summary>
        public SetConditionLocationBottomDrawerViewModelArguments(int? rating, string comment, GeoCoordinate? coordinate, MapViewModel mapbox)
        {
            Rating = rating;
            Comment = comment;
            Coordinate = coordinate;
            Mapbox = mapbox;
        }

        public int? Rating { get; set; }
        public string Comment { get; set; }
        public GeoCoordinate? Coordinate { get; set; }
        public MapViewModel Mapbox { get; set; }

    }
}
