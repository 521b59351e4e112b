/*
 * Reads places from the server as GeoJSON-style features and turns them into points of interest,
 * and copies a place's weekly hours onto a WeekHours. Each feature converts its properties first
 * and then sets the coordinate from the point geometry. The collection drops features that give no
 * point of interest.
 */
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Models.V2.DTOs;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.DTOs.TrailApi
{
    public class Photo
    {
        [JsonProperty("imageUrl")]
        public string ImageUrl { get; set; }
    }

    /// <summary>A place's hours, one opening and closing time per day.</summary>
    public class HoursOfOperation
    {
        public OpenClose Monday { get; set; }
        public OpenClose Tuesday { get; set; }
        public OpenClose Wednesday { get; set; }
        public OpenClose Thursday { get; set; }
        public OpenClose Friday { get; set; }
        public OpenClose Saturday { get; set; }
        public OpenClose Sunday { get; set; }

        public class OpenClose
        {
            public string Open { get; set; }
            public string Close { get; set; }
        }
    }

    public static class HoursOfOperationExtensions
    {
        /// <summary>Sets each day of the week from the place's hours.</summary>
        public static void GetDayHoursForEachDay(this WeekHours weekHours, HoursOfOperation hours)
        {
            // This Monday-to-Sunday order must match weekHours.DayCodes by index. hours must not
            // be null, and a missing day passes null open and close times to SetDayHours.
            var byDay = new[] { hours.Monday, hours.Tuesday, hours.Wednesday, hours.Thursday, hours.Friday, hours.Saturday, hours.Sunday };
            for (var i = 0; i < byDay.Length; i++)
            {
                weekHours.SetDayHours(weekHours.DayCodes[i], byDay[i]?.Open, byDay[i]?.Close);
            }
        }
    }

    /// <summary>A place as a GeoJSON feature: a point and the place's properties.</summary>
    public class PlacesFeatureDto
    {
        [JsonProperty("geometry")]
        public PointGeometryDto Geometry { get; set; }

        [JsonProperty("properties")]
        public PlacesBaseDto Properties { get; set; }

        public PointOfInterest ConvertToPointOfInterest()
        {
            var poi = Properties?.ToPointOfInterest();
            // Coordinates come longitude first: [10.5, 59.9] gives latitude 59.9, longitude 10.5.
            // With no geometry or fewer than two values, the coordinate stays as ToPointOfInterest
            // left it, and null properties give a null result.
            if (poi != null && Geometry?.Coordinates?.Length >= 2)
            {
                poi.GeoCoordinate = new GeoCoordinate(Geometry.Coordinates[1], Geometry.Coordinates[0]);
            }

            return poi;
        }
    }

    public class PlacesDto
    {
        [JsonProperty("features")]
        public List<PlacesFeatureDto> Features { get; set; }

        public List<PointOfInterest> ConvertToPointsOfInterest()
        {
            // Null Features gives an empty list, and features that convert to null are left out.
            return Features?.Select(f => f.ConvertToPointOfInterest()).Where(p => p != null).ToList() ?? new List<PointOfInterest>();
        }
    }
}
