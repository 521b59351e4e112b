/*
 * Geometry base type and the JSON converter that picks its concrete subclass. On read, the
 * converter loads the object and chooses point, line or polygon geometry from its "type" value. It
 * then lets the serializer fill the chosen instance. Writing is left to default serialization.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalleVik.Portable.Models.DTOs.Search
{
    /// <summary>
    /// Serialization information.
    /// </summary>
    [JsonConverter(typeof(SearchGeometryConverter))]
    public abstract class SearchGeometry
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Compares only Type, so two points with different coordinates are equal here.
        /// </summary>
        public bool Equals(SearchGeometry geometry)
        {
            return Type == geometry.Type;
        }
    }

    public class SearchGeometryConverter : JsonConverter
    {
        public override bool CanWrite
        {
            get { return false; }
        }

        public override bool CanConvert(Type objectType)
        {
            // Only the declared abstract type matches, not its subclasses.
            return objectType == typeof(SearchGeometry);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new InvalidOperationException("Use default serialization.");
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jsonObject = JObject.Load(reader);

            SearchGeometry target = null;
            // The match is exact and case-sensitive. Any other value, such as "MultiPoint" or
            // "point", gives null instead of a geometry.
            switch (jsonObject["type"].Value<string>())
            {
                case "Point":
                    target = new SearchPointGeometry();
                    break;
                case "LineString":
                    target = new SearchLineGeometry();
                    break;
                case "Polygon":
                    target = new SearchPolygonGeometry();
                    break;
            }
            if (target == null)
            {
                return null;
            }
            serializer.Populate(jsonObject.CreateReader(), target);

            return target;
        }
    }
}
