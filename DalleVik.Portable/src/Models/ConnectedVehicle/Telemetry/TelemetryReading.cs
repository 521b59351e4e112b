/*
 * Represents one named telemetry reading as received in JSON, with six nullable typed value slots.
 * The GetValueTelemetry overloads turn it into a typed ValueTelemetry. Only the first filled slot,
 * in the fixed order int, long, double, DateTime, bool, string, is used, and the reading's
 * timestamps are copied across.
 */
using Newtonsoft.Json;
using System;

namespace DalleVik.Portable.Models.ConnectedVehicle.Telemetry
{
    public class TelemetryReading : TelemetryBase
    {
        public bool HasValue
        {
            get
            {
                // Uses the same slot order as GetValueTelemetry. An empty string counts as unset,
                // so a reading whose only value is stringValue "" reports false.
                if (!IntegerValue.HasValue && !LongValue.HasValue && !DoubleValue.HasValue && !DateTimeValue.HasValue && !BooleanValue.HasValue && string.IsNullOrEmpty(StringValue))
                {
                    return false;
                }

                return true;
            }
        }

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("intValue", NullValueHandling = NullValueHandling.Ignore)]
        public int? IntegerValue { get; set; }

        [JsonProperty("longValue", NullValueHandling = NullValueHandling.Ignore)]
        public long? LongValue { get; set; }

        [JsonProperty("doubleValue", NullValueHandling = NullValueHandling.Ignore)]
        public double? DoubleValue { get; set; }

        [JsonProperty("stringValue", NullValueHandling = NullValueHandling.Ignore)]
        public string StringValue { get; set; }

        [JsonProperty("dateTimeValue", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? DateTimeValue { get; set; }

        [JsonProperty("boolValue", NullValueHandling = NullValueHandling.Ignore)]
        public bool? BooleanValue { get; set; }

        public TelemetryReading()
        {
            // Stamps creation time; a deserialized "timestamp" field replaces it because
            // Newtonsoft sets properties after the constructor runs.
            TimestampUTCDateTime = DateTime.UtcNow;
        }

        public TelemetryBase GetValueTelemetry()
        {
            string type = string.Empty;
            return GetValueTelemetry(out type);
        }

        /// <summary>
        /// Chooses T from the first filled slot, so the cast in the generic overload matches the
        /// stored type. E.g. with intValue and doubleValue both set it returns
        /// ValueTelemetry&lt;int&gt;. With no slot set it returns null and valueTypeName stays
        /// "SEARCHING".
        /// </summary>
        public TelemetryBase GetValueTelemetry(out string valueTypeName)
        {
            TelemetryBase telemetry = null;
            valueTypeName = "SEARCHING";

            if (IntegerValue.HasValue)
            {
                telemetry = GetValueTelemetry<int>(out valueTypeName);
            }
            else if (LongValue.HasValue)
            {
                telemetry = GetValueTelemetry<long>(out valueTypeName);
            }
            else if (DoubleValue.HasValue)
            {
                telemetry = GetValueTelemetry<double>(out valueTypeName);
            }
            else if (DateTimeValue.HasValue)
            {
                telemetry = GetValueTelemetry<DateTime>(out valueTypeName);
            }
            else if (BooleanValue.HasValue)
            {
                telemetry = GetValueTelemetry<bool>(out valueTypeName);
            }
            else if (!string.IsNullOrEmpty(StringValue))
            {
                telemetry = GetValueTelemetry<string>(out valueTypeName);
            }

            return telemetry;
        }

        public ValueTelemetry<T> GetValueTelemetry<T>()
        {
            var type = string.Empty;
            return GetValueTelemetry<T>(out type);
        }

        public ValueTelemetry<T> GetValueTelemetry<T>(out string valueTypeName)
        {
            ValueTelemetry<T> telemetry = null;
            object val = null;

            // The slot found decides both the value and valueTypeName, whatever T the caller asked
            // for.
            if (IntegerValue.HasValue)
            {
                val = IntegerValue.Value;
                valueTypeName = "intValue";
            }
            else if (LongValue.HasValue)
            {
                val = LongValue.Value;
                valueTypeName = "longValue";
            }
            else if (DoubleValue.HasValue)
            {
                val = DoubleValue.Value;
                valueTypeName = "doubleValue";
            }
            else if (DateTimeValue.HasValue)
            {
                val = DateTimeValue.Value;
                valueTypeName = "dateTimeValue";
            }
            else if (BooleanValue.HasValue)
            {
                val = BooleanValue.Value;
                valueTypeName = "boolValue";
            }
            else if (!string.IsNullOrEmpty(StringValue))
            {
                val = StringValue;
                valueTypeName = "stringValue";
            }
            else
            {
                valueTypeName = "INVALID";
            }

            if (val != null)
            {
                // (T)val unboxes, which needs T to be the slot's exact type: a long value read
                // with T = double throws InvalidCastException. TimestampSeconds is assigned after
                // TimestampUTCDateTime, so when seconds are present the date derived from them
                // replaces the copied one.
                telemetry = new ValueTelemetry<T>
                {
                    Value = (T)val,
                    TimestampUTCDateTime = this.TimestampUTCDateTime,
                    TimestampSeconds = this.TimestampSeconds
                };
            }

            return telemetry;
        }
    }
}
