/*
 * Builds a native Mapbox line Feature from a shared PolylineFeature by way of JSON. The
 * coordinates become (longitude, latitude) pairs, are serialized through InternalLineString, and
 * are parsed back with LineString.FromJson. The result is wrapped in a Feature that receives the
 * source attributes.
 */
using Android.Graphics;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map;
using DalleVik.Portable.Map.Mapbox;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Com.Mapbox.Geojson;
using Com.Mapbox.Mapboxsdk.Geometry;

namespace DalleVik.Droid.Map.Mapbox
{
    public class DroidPolylineFeatureHandler : MultiPointFeatureHandler<PolylineFeature>
    {
        public DroidPolylineFeatureHandler(PolylineFeature pf) : base(pf)
        {
        }

        public override object CreateNativeMapFeature()
        {
            // Each pair puts longitude first, the GeoJSON order.
            var line = new InternalLineString(this.SourceFeature?.Coordinates?.Select(x => (x.Longitude, x.Latitude)));

            var stringline = JsonConvert.SerializeObject(line);

            var lineString = Com.Mapbox.Geojson.LineString.FromJson(stringline);
            var feature = Com.Mapbox.Geojson.Feature.FromGeometry(lineString);
            lineString.Dispose(); // cleanup for improved memory management

            feature.CopyAttributesFrom(this.SourceFeature); // Copies id and other attributes

            return feature;
        }
    }
}
