/*
 * Models GeoJSON for Json.NET: a feature collection holds features, and each feature pairs a
 * geometry with a properties object. GeometryDto and FeaturePropertiesDto are read through their
 * converters, which pick the subclass from the "type" or "featureType" text. Each geometry
 * subclass sets its own Type in its constructor, so a new instance already carries the right
 * "type".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models
{
    /// <summary>A GeoJSON geometry; GeometryConverter reads the subtype that "type" names.</summary>
    [JsonConverter(typeof(GeometryConverter))]
    public abstract class GeometryDto
    {
        /// <summary>
        /// The subclass constructors write these names with ToString, so the strings sent are
        /// "Point", "LineString" and "Polygon". Renaming a member changes the JSON.
        /// </summary>
        public enum GeometryType
        {
            Point,
            LineString,
            Polygon
        }

        [JsonProperty("type")]
        public string Type { get; set; }
    }

    /// <summary>Coordinates are longitude, latitude and an optional elevation.</summary>
    public class PointGeometryDto : GeometryDto
    {
        public PointGeometryDto()
        {
            Type = GeometryType.Point.ToString();
        }

        [JsonProperty("coordinates")]
        public double[] Coordinates { get; set; }
    }

    public class LineStringGeometryDto : GeometryDto
    {
        public LineStringGeometryDto()
        {
            Type = GeometryType.LineString.ToString();
        }

        [JsonProperty("coordinates")]
        public List<double[]> Coordinates { get; set; } = new List<double[]>();
    }

    /// <summary>Rings of positions; the first ring is the outline.</summary>
    public class PolygonGeometryDto : GeometryDto
    {
        public PolygonGeometryDto()
        {
            Type = GeometryType.Polygon.ToString();
        }

        /// <summary>
        /// There are three levels here: the list of rings, each ring a list of positions, and each
        /// position a [longitude, latitude] array.
        /// </summary>
        [JsonProperty("coordinates")]
        public List<List<double[]>> Coordinates { get; set; } = new List<List<double[]>>();
    }

    /// <summary>A feature's properties; PropertiesConverter reads the subtype that "featureType" names.</summary>
    [JsonConverter(typeof(PropertiesConverter))]
    public class FeaturePropertiesDto
    {
        public enum PropFeatureType
        {
            RideCondition,
            PlannedTrack,
            RouteSegment,
            Geofence
        }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("featureType")]
        public string FeatureType { get; set; }
    }

    public class FeatureDto
    {
        [JsonProperty("type")]
        public string Type { get; set; } = "Feature";

        [JsonProperty("geometry")]
        public GeometryDto Geometry { get; set; }

        [JsonProperty("properties")]
        public FeaturePropertiesDto Properties { get; set; }
    }

    /// <summary>
    /// Unlike FeatureDto, Type has no default here, so a collection built in code keeps Type null
    /// unless it is set.
    /// </summary>
    public class FeatureCollectionDto
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("features")]
        public List<FeatureDto> Features { get; set; } = new List<FeatureDto>();
    }
}
