using System.Text.Json.Nodes;
using Com.Mapbox.Geojson;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;

namespace DalleVik.Droid.Map.Mapbox
{
    public static class FeatureExtensions
    {
        /// <summary>Copies the map feature's attributes, its entity id among them, into the native feature's properties.</summary>
        public static void CopyAttributesFrom(this Feature feature, MapFeature source)
        {
            foreach (var attribute in source.StringAttributes)
                feature.AddStringProperty(attribute.Key, attribute.Value);
            foreach (var attribute in source.NumberAttributes)
                feature.AddNumberProperty(attribute.Key, new Java.Lang.Double(attribute.Value));
        }

        /// <summary>The map's own feature for a native one: its entity id, properties and, for a point, its coordinate.</summary>
        public static MapFeature ToMapFeature(this Feature feature)
        {
            var properties = feature.Properties();
            var result = new PointFeature(properties[MapFeature.EntityIdField]?.ToString() ?? feature.Id);
            if (feature.Geometry is Point point)
                result.Coordinate = new GeoCoordinate(point.Latitude(), point.Longitude());
            foreach (var property in properties)
            {
                if (property.Value is JsonValue value && value.TryGetValue(out double number))
                    result.NumberAttributes[property.Key] = number;
                else if (property.Value != null)
                    result.StringAttributes[property.Key] = property.Value.ToString();
            }
            return result;
        }
    }
}
