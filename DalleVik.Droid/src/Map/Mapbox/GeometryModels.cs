/*
 * Classes that Json.NET serializes into GeoJSON geometry objects. Each one writes a "type" member,
 * and InternalLineString adds "coordinates", a list of [longitude, latitude] pairs in GeoJSON
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using LineString = System.Collections.Generic.List<(double longitude, double latitude)>;

namespace DalleVik.Droid.Map.Mapbox
{
    /// <summary>
    /// Internal classes that model geojson coordinate definitions
    /// </summary>
    public abstract class InternalGeometry
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; }
        public InternalGeometry(string type)
        {
            Type = type;
        }
    }

    public class InternalLineString : InternalGeometry
    {
        [JsonProperty(PropertyName = "coordinates")]
        public System.Collections.Generic.IList<System.Collections.Generic.IList<double>> Coordinates { get; }
        /// <summary>
        /// A null sequence gives an empty coordinates list, not a null one, so "coordinates" is
        /// always written as an array.
        /// </summary>
        public InternalLineString(IEnumerable<(double longitude, double latitude)> points) : base("LineString")
        {
            if (points == null)
            {
                Coordinates = new List<IList<double>>();
                return;
            }
            // Longitude comes first, as GeoJSON requires. Example: the point (10.7, 59.9) becomes
            // [10.7, 59.9].
            Coordinates = points.Select(x => new List<double> { x.longitude, x.latitude } as IList<double>).ToList();
        }
    }
}
