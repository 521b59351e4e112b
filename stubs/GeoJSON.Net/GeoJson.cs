// Stand-in for GeoJSON.Net: the Feature, LineString and Position types the app builds, serialised as GeoJSON with Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GeoJSON.Net.Geometry
{
    public interface IGeometryObject
    {
    }

    // Written as [longitude, latitude], as GeoJSON orders coordinates.
    [JsonConverter(typeof(PositionConverter))]
    public class Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    internal sealed class PositionConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(Position);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var position = (Position)value;
            new JArray(position.Longitude, position.Latitude).WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var array = JArray.Load(reader);
            // Any third, altitude element is dropped here, where GeoJSON.Net keeps it as the
            // position's altitude.
            return new Position((double)array[1], (double)array[0]);
        }
    }

    public class LineString : IGeometryObject
    {
        /// <summary>
        /// A LineString with fewer than two positions is accepted here, unlike GeoJSON.Net, which
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public LineString(IEnumerable<Position> coordinates)
        {
            Coordinates = coordinates.ToList().AsReadOnly();
        }

        [JsonProperty("type")]
        public string Type => "LineString";

        [JsonProperty("coordinates")]
        public IReadOnlyCollection<Position> Coordinates { get; }
    }
}

namespace GeoJSON.Net.Feature
{
    using GeoJSON.Net.Geometry;

    public class Feature
    {
        public Feature(IGeometryObject geometry)
        {
            Geometry = geometry;
        }

        [JsonProperty("type")]
        public string Type => "Feature";

        [JsonProperty("geometry")]
        public IGeometryObject Geometry { get; }

        [JsonProperty("properties")]
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public override string ToString() => JsonConvert.SerializeObject(this);
    }
}
