/*
 * Reads named values from vehicle telemetry through GetProperty and wraps mileage and hours in the
 * Distance and Time unit types. It also turns a raw JSON telemetry object into a ValueTelemetry
 * with a timestamp. Each telemetry reader accepts a null telemetry through null-conditional calls
 * and then returns null, false, or a tuple of nulls.
 */
using System;
using Newtonsoft.Json.Linq;
using DalleVik.Portable.Models.Units;

namespace DalleVik.Portable.Models.ConnectedVehicle.Telemetry
{
    public static class VehicleTelemetryExtensions
    {
        /// <summary>
        /// Gets fuel range or null if not a valid value in telemetry property
        /// </summary>
        public static double? FuelRange(this VehicleTelemetry telemetry)
        {
            return telemetry?.GetProperty<double?>("fuelRange");
        }

        /// <summary>
        /// The raw number is taken as statute miles; a missing property or null telemetry gives
        /// null instead of a zero distance.
        /// </summary>
        public static Distance? DistanceUntilOilChange(this VehicleTelemetry telemetry)
        {
            var distanceUntilOilChange = telemetry?.GetProperty<double?>("distanceUntilOilChange");
            if (distanceUntilOilChange.HasValue)
            {
                return Distance.InStatuteMiles(distanceUntilOilChange.Value);
            }

            return null;
        }

        /// <summary>
        /// Uses the same statute-mile conversion as the oil-change distance, read from the
        /// "maximumOilLife" property.
        /// </summary>
        public static Distance? MaximumOilLife(this VehicleTelemetry telemetry)
        {
            var maxOilLife = telemetry?.GetProperty<double?>("maximumOilLife");
            if (maxOilLife.HasValue)
            {
                return Distance.InStatuteMiles(maxOilLife.Value);
            }
            return null;
        }

        public static Time? NextServiceGaugeValues(this VehicleTelemetry telemetry)
        {
            var hours = telemetry?.GetProperty<double?>("hours");

            if (hours.HasValue)
            {
                // The double is narrowed to float before conversion, so very precise hour values
                // lose digits.
                return Time.InHours((float)hours.Value);
            }

            return null;
        }

        public static bool IsEV(this VehicleTelemetry telemetry)
        {
            // Only whether an "electric" value is present counts, not its size, so even a reading
            // of 0 marks the vehicle as EV.
            var evFuelGaugeValue = telemetry?.GetProperty<double?>("electric");
            return evFuelGaugeValue.HasValue;
        }

        public static (bool? FrontLow, bool? FrontLeftLow, bool? FrontRightLow, bool? RearLow, bool? RearLeftLow, bool? RearRightLow)
            TirePressureLowIndicators(this VehicleTelemetry telemetry)
        {
            // Each flag is read on its own, so any one position can be null while the others hold
            // values.
            return (telemetry?.GetProperty<bool?>("tirePressureLowIndicators_Front"),
                    telemetry?.GetProperty<bool?>("tirePressureLowIndicators_FrontLeft"),
                    telemetry?.GetProperty<bool?>("tirePressureLowIndicators_FrontRight"),
                    telemetry?.GetProperty<bool?>("tirePressureLowIndicators_Rear"),
                    telemetry?.GetProperty<bool?>("tirePressureLowIndicators_RearLeft"),
                    telemetry?.GetProperty<bool?>("tirePressureLowIndicators_RearRight"));
        }
        
        /// <summary>
        /// Returns null when the object is null or has no "value" key.
        /// </summary>
        public static ValueTelemetry<T> ParseValueTelemetry<T>(this JObject telemetryData)
        {
            ValueTelemetry<T> parsedTelemetryData = null;

            if (telemetryData != null)
            {
                DateTime? timestampAsUTCDateTime = null;
                long? timestampAsSeconds = null;
                // At most one timestamp field is set: the date when it parses, otherwise whole
                // seconds, otherwise neither.
                try
                {
                    timestampAsUTCDateTime = telemetryData.Value<DateTime>("timestamp");
                }
                catch
                {
                    // Timestamp may not be UTC date, so let's just try to parse as long
                    try
                    {
                        timestampAsSeconds = telemetryData.Value<long>("timestamp");
                    }
                    catch
                    {
                        // We did our best, just pass along the known timestamp values
                    }
                }

                // The timestamp is parsed even when "value" is absent, and that result is then
                // dropped.
                if (telemetryData.ContainsKey("value"))
                    parsedTelemetryData = new ValueTelemetry<T>
                    {
                        Value = telemetryData.Value<T>("value"),
                        TimestampUTCDateTime = timestampAsUTCDateTime,
                        TimestampSeconds = timestampAsSeconds
                    };
            }

            return parsedTelemetryData;
        }
    }
}
