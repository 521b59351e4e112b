using Com.Mapbox.Geojson;
using DalleVik.Portable.Map.Mapbox;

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
    }
}
