// Stands in for Mapbox's GeoJSON library for Java (Point, LineString, Polygon, Feature, FeatureCollection): geometries keep their coordinates and write GeoJSON.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Android.Runtime;

namespace Com.Mapbox.Geojson
{
    /// <summary>
    /// Models GeoJSON geometries in memory and writes them as GeoJSON text, standing in for the
    /// Mapbox GeoJSON classes. Points hold longitude, then latitude. A LineString holds points, and
    /// a Polygon holds rings with the outer ring first. Each geometry's ToJson nests the coordinate
    /// arrays of its parts. A Feature pairs one geometry with a properties object and an id, and
    /// FeatureCollection parses each feature's JSON text again to build its array.
    /// </summary>
    public interface IGeometry : IJavaObject, Java.Interop.IJavaPeerable
    {
        string Type();
        string ToJson();
    }

    public abstract class GeometryBase : Java.Lang.Object, IGeometry
    {
        public abstract string Type();
        internal abstract JsonNode Coordinates();
        public string ToJson() => new JsonObject { ["type"] = Type(), ["coordinates"] = Coordinates() }.ToJsonString();
        internal static JsonArray Arr(IEnumerable<JsonNode> items) => new JsonArray(items.ToArray());
    }

    [Register("com/mapbox/geojson/Point", DoNotGenerateAcw = true)]
    public sealed class Point : GeometryBase
    {
        Point(double longitude, double latitude) { lng = longitude; lat = latitude; }
        readonly double lng, lat;
        public static Point FromLngLat(double longitude, double latitude) => new Point(longitude, latitude);
        public double Longitude() => lng;
        public double Latitude() => lat;
        public override string Type() => "Point";
        internal override JsonNode Coordinates() => new JsonArray(lng, lat);
    }

    [Register("com/mapbox/geojson/LineString", DoNotGenerateAcw = true)]
    public sealed class LineString : GeometryBase
    {
        readonly List<Point> points;
        LineString(IEnumerable<Point> points) { this.points = points.ToList(); }
        public static LineString FromLngLats(IList<Point> points) => new LineString(points);
        public static LineString FromJson(string json)
        {
            var coords = JsonNode.Parse(json)?["coordinates"]?.AsArray() ?? new JsonArray();
            return new LineString(coords.Select(c => Point.FromLngLat((double)c[0], (double)c[1])));
        }
        public override string Type() => "LineString";
        internal override JsonNode Coordinates() => Arr(points.Select(p => p.Coordinates()));
    }

    [Register("com/mapbox/geojson/Polygon", DoNotGenerateAcw = true)]
    public sealed class Polygon : GeometryBase
    {
        readonly List<LineString> rings;
        Polygon(IEnumerable<LineString> rings) { this.rings = rings.ToList(); }
        public static Polygon FromOuterInner(LineString outer, params LineString[] inner) => new Polygon(new[] { outer }.Concat(inner ?? new LineString[0]));
        public static Polygon FromOuterInner(LineString outer, IList<LineString> inner) => new Polygon(new[] { outer }.Concat(inner ?? new LineString[0]));
        public override string Type() => "Polygon";
        internal override JsonNode Coordinates() => Arr(rings.Select(r => r.Coordinates()));
    }

    [Register("com/mapbox/geojson/Feature", DoNotGenerateAcw = true)]
    public sealed class Feature : Java.Lang.Object
    {
        readonly JsonObject properties;
        Feature(IGeometry geometry, JsonObject properties, string id) { Geometry = geometry; this.properties = properties ?? new JsonObject(); Id = id; }
        public IGeometry Geometry { get; }
        public string Id { get; }
        public static Feature FromGeometry(IGeometry geometry) => new Feature(geometry, null, null);
        public static Feature FromGeometry(IGeometry geometry, JsonObject properties, string id) => new Feature(geometry, properties, id);
        public JsonObject Properties() => properties;
        public void AddStringProperty(string key, string value) => properties[key] = value;
        public void AddNumberProperty(string key, Java.Lang.Number value) => properties[key] = value?.DoubleValue();
        public bool HasProperty(string key) => properties.ContainsKey(key);
        public string ToJson() => new JsonObject
        {
            ["type"] = "Feature",
            ["id"] = Id,
            ["geometry"] = Geometry == null ? null : JsonNode.Parse(Geometry.ToJson()),
            ["properties"] = properties.DeepClone(),
        }.ToJsonString();
    }

    [Register("com/mapbox/geojson/FeatureCollection", DoNotGenerateAcw = true)]
    public sealed class FeatureCollection : Java.Lang.Object
    {
        readonly List<Feature> features;
        FeatureCollection(IEnumerable<Feature> features) { this.features = features.ToList(); }
        public static FeatureCollection FromFeatures(Feature[] features) => new FeatureCollection(features);
        public static FeatureCollection FromFeatures(IList<Feature> features) => new FeatureCollection(features);
        public static FeatureCollection FromFeature(Feature feature) => new FeatureCollection(new[] { feature });
        public IList<Feature> Features() => features;
        public string ToJson() => new JsonObject { ["type"] = "FeatureCollection", ["features"] = GeometryBase.Arr(features.Select(f => JsonNode.Parse(f.ToJson()))) }.ToJsonString();
    }
}
