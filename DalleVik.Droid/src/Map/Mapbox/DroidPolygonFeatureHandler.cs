/*
 * Builds a native Mapbox polygon Feature from a shared PolygonFeature.
 * CreateSourceFeatureCoordinates copies the coordinates into native points and closes the ring.
 * CreateNativeMapFeature makes those points the outer ring of the polygon, with no holes. Each
 * intermediate native wrapper is disposed once the next object has been built from it.
 */
using Newtonsoft.Json.Converters;

using Newtonsoft.Json;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map;
using DalleVik.Portable.Map.Mapbox;
using System.Collections.Generic;
using System.Linq;

using Com.Mapbox.Geojson;
using Com.Mapbox.Mapboxsdk.Geometry;

namespace DalleVik.Droid.Map.Mapbox
{
    public class DroidPolygonFeatureHandler : MultiPointFeatureHandler<PolygonFeature>
    {
        public DroidPolygonFeatureHandler(PolygonFeature pf) : base(pf)
        {
        }

        public override object CreateNativeMapFeature()
        {
            var nativeCoordinates = this.CreateSourceFeatureCoordinates();
            var ls = LineString.FromLngLats(nativeCoordinates);

            // Dispose Native Point objectss
            foreach (var nativeCoord in nativeCoordinates)
            {
                nativeCoord.Dispose();
            }

            // The empty array means the polygon has no inner rings.
            var polygon = Com.Mapbox.Geojson.Polygon.FromOuterInner(ls, new LineString[0]);
            ls.Dispose();

            var feature = Com.Mapbox.Geojson.Feature.FromGeometry(polygon);
            polygon.Dispose();

            feature.CopyAttributesFrom(this.SourceFeature); // Copies id and other attributes

            return feature;
        }

        protected virtual IList<Point> CreateSourceFeatureCoordinates()
        {
            var nativeCoordinates = new List<Point>();
            if (this.SourceFeature?.Coordinates != null)
            {
                // Copy all existing in the polygon
                foreach (var it in this.SourceFeature.Coordinates)
                {
                    var coord = Point.FromLngLat(it.Longitude, it.Latitude);
                    nativeCoordinates.Add(coord);
                }

                // Close the shape
                if (nativeCoordinates.Any())
                {
                    // A GeoJSON ring must end on its first position, so A, B, C becomes A, B, C,
                    // A. An empty list stays empty and gets no closing point.
                    nativeCoordinates.Add(nativeCoordinates.First());
                }
            }

            return nativeCoordinates;

        }
    }
}
