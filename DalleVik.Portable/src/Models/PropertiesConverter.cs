/*
 * Reads JSON feature properties into the DTO class that matches their "featureType" string, for
 * Json.NET. ReadJson loads the whole object and chooses the target type. It then populates that
 * instance from the loaded object. Writing is turned off, so serialization uses Json.NET's default
 * behaviour.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalleVik.Portable.Models
{
    public class PropertiesConverter : JsonConverter
    {
        /// <summary>
        /// Because CanWrite is false, Json.NET serializes normally and does not call WriteJson.
        /// </summary>
        public override bool CanWrite { get { return false; } }

        public override bool CanRead { get { return true; } }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(FeaturePropertiesDto);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) 
        {
            // Loading into a JObject consumes the reader, so population later reads from a new
            // reader over this object.
            var jo = JObject.Load(reader);

            object typedProperties = null;
            string featureType = null;
            if (jo["featureType"] != null)
            {
                featureType = jo["featureType"].Value<string>();
            }

            // The string must equal the enum member name exactly, including case. A missing
            // featureType leaves the value null, which matches no branch.
            if (featureType == FeaturePropertiesDto.PropFeatureType.RideCondition.ToString())
            {
                typedProperties = new RidingConditionReportPropertiesDto();
            }
            else if (featureType == FeaturePropertiesDto.PropFeatureType.PlannedTrack.ToString())
            {
                typedProperties = new PlannedTrackPropertiesDto();
            }
            else if (featureType == FeaturePropertiesDto.PropFeatureType.RouteSegment.ToString())
            {
                typedProperties = new V2.RouteSegmentPropertiesDto();
            }
            else if (featureType == FeaturePropertiesDto.PropFeatureType.Geofence.ToString())
            {
                typedProperties = new GeofencePropertiesDto();
            }
            else
            {
                try
                {
                    // Unknown types try the requested type's parameterless constructor. Any
                    // exception is swallowed, and the finally block falls back to a plain
                    // FeaturePropertiesDto.
                    var constructor = objectType?.GetConstructor(Type.EmptyTypes);
                    if (constructor != null)
                    {
                        typedProperties = constructor.Invoke(Array.Empty<object>());
                    }
                }
                catch
                {
                }
                finally
                {
                    if (typedProperties == null)
                    {
                        typedProperties = new FeaturePropertiesDto();
                    }
                }
            }

            // Fills the chosen instance from every property in the JSON object, including
            // featureType itself.
            serializer.Populate(jo.CreateReader(), typedProperties);

            return typedProperties;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new InvalidOperationException("Use default serialization.");
        }
    }
}
