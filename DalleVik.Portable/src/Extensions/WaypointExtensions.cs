/*
 * Converts Waypoint models into feature DTOs and geographic coordinates. The list version builds
 * on the single-item version and drops the nulls it returns.
 */
using System.Collections.Generic;

using DalleVik.Portable.Models;

namespace DalleVik.Portable.Extensions
{
    /// <summary>
    /// Extension methods for Waypoint types
    /// </summary>
    public static class WaypointExtensions
    {
        /// <summary>
        /// A null sequence gives an empty list, never null. Null waypoints inside the sequence are
        /// skipped, so the output can be shorter than the input.
        /// </summary>
        public static IEnumerable<FeatureDto> ToFeatureDtos(this IEnumerable<Waypoint> waypoints)
        {
            var featureDtos = new List<FeatureDto>();

            if (waypoints != null)
            {
                foreach (var wp in waypoints)
                {
                    var featureDto = wp.ToFeatureDto();
                    if (featureDto != null)
                    {
                        featureDtos.Add(featureDto);
                    }
                }
            }

            return featureDtos;
        }

        /// <summary>
        /// Builds a GeoJSON-style point feature. The coordinates come from the waypoint's
        /// GeoCoordinate, the Guid becomes the string Id, and Type and Name are copied into the
        /// properties.
        /// </summary>
        public static FeatureDto ToFeatureDto(this Waypoint waypoint)
        {
            if (waypoint == null)
            {
                return null;
            }

            return new FeatureDto
            {
                Type = "Feature",
                Geometry = new PointGeometryDto
                {
                    Type = GeometryDto.GeometryType.Point.ToString(),
                    Coordinates = waypoint.GeoCoordinate.ToPositionArray(),
                },
                Properties = new FeaturePropertiesDto
                {
                    Id = waypoint.Guid.ToString(),
                    FeatureType = waypoint.Type,
                    Name = waypoint.Name,
                },
            };
        }

        /// <summary>
        /// Copies latitude, longitude and elevation into a new GeoCoordinate; a null waypoint
        /// yields the type's default value.
        /// </summary>
        public static GeoCoordinate ToGeoCoordinate(this Waypoint waypoint)
        {
            if (waypoint == null)
            {
                return default;
            }

            return new GeoCoordinate
            {
                Latitude = waypoint.GeoCoordinate.Latitude,
                Longitude = waypoint.GeoCoordinate.Longitude,
                Elevation = waypoint.GeoCoordinate.Elevation,
            };
        }
    }
}
