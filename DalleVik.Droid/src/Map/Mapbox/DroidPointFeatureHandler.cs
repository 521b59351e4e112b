/*
 * Turns one shared PointFeature into a native Mapbox GeoJSON Feature with a point geometry, then
 * copies the source feature's attributes onto it.
 */
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map.Mapbox;
using Com.Mapbox.Geojson;
using Com.Mapbox.Mapboxsdk.Geometry;
using Newtonsoft.Json;

namespace DalleVik.Droid.Map.Mapbox
{
    public class DroidPointFeatureHandler : DalleVik.Portable.Map.FeatureHandler<PointFeature>
    {
        public DroidPointFeatureHandler(PointFeature pf) : base(pf)
        {
        }

        public override object CreateNativeMapFeature()
        {
            // GeoJSON points take longitude first, the reverse of LatLng.
            var point = Point.FromLngLat(this.SourceFeature.Coordinate.Longitude, this.SourceFeature.Coordinate.Latitude);
            var feature = Com.Mapbox.Geojson.Feature.FromGeometry(point);

            feature.CopyAttributesFrom(this.SourceFeature); // Copies id and other attributes

            point.Dispose(); // cleanup for better memory management

            return feature;
        }
    }
}
