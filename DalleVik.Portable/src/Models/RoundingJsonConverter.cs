/*
 * A Json.NET converter for double values that writes them rounded and leaves reading to the
 * serializer's default. With no arguments it rounds to 2 decimals, with midpoints rounded away
 * from zero.
 */
using System;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models
{
    public class RoundingJsonConverter : JsonConverter
    {
        readonly int precision;
        readonly MidpointRounding rounding;

        public RoundingJsonConverter() : this(2)
        {
        }

        public RoundingJsonConverter(int precision) : this(precision, MidpointRounding.AwayFromZero)
        {
        }

        public RoundingJsonConverter(int precision, MidpointRounding rounding)
        {
            this.precision = precision;
            this.rounding = rounding;
        }

        /// <summary>
        /// Because CanRead is false, Json.NET does not call ReadJson.
        /// </summary>
        public override bool CanRead => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(double);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // With precision 1, 1.25 is written as 1.3 under AwayFromZero but as 1.2 under ToEven.
            writer.WriteValue(Math.Round((double)value, precision, rounding));
        }
    }
}
