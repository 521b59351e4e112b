using System;
using System.Linq;
using Newtonsoft.Json;

namespace DalleVik.Portable.Converters
{
    /// <summary>
    /// Reads an enum by name (any case) or number and never fails on a value it does not know: that becomes the member named
    /// in the attribute, else "Unknown", else the first member (null for a nullable enum). Writes the member's name.
    /// </summary>
    public class TolerantEnumConverter : JsonConverter
    {
        readonly string fallbackName;

        public TolerantEnumConverter()
        {
        }

        public TolerantEnumConverter(string fallbackName)
        {
            this.fallbackName = fallbackName;
        }

        public override bool CanConvert(Type objectType) => (Nullable.GetUnderlyingType(objectType) ?? objectType).IsEnum;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var nullable = Nullable.GetUnderlyingType(objectType) != null;
            var enumType = Nullable.GetUnderlyingType(objectType) ?? objectType;
            var names = Enum.GetNames(enumType);

            if (reader.TokenType == JsonToken.String)
            {
                var name = names.FirstOrDefault(n => string.Equals(n, ((string)reader.Value)?.Trim(), StringComparison.OrdinalIgnoreCase));
                if (name != null)
                    return Enum.Parse(enumType, name);
            }
            else if (reader.TokenType == JsonToken.Integer)
            {
                var number = Convert.ToInt64(reader.Value);
                foreach (var value in Enum.GetValues(enumType))
                    if (Convert.ToInt64(value) == number)
                        return value;
            }

            if (nullable)
                return null;

            var fallback = names.FirstOrDefault(n => n == fallbackName) ?? names.FirstOrDefault(n => n == "Unknown");
            return fallback != null ? Enum.Parse(enumType, fallback) : Enum.GetValues(enumType).GetValue(0);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
                writer.WriteNull();
            else
                writer.WriteValue(value.ToString());
        }
    }
}
