/*
 * Summarizes a VehicleTelemetry snapshot: the newest and oldest timestamps among its readings, and
 * how many readings hold a value. The two timestamp methods reflect over every public property of
 * VehicleTelemetry. They keep each TelemetryBase reading whose UTC timestamp is set and not later
 * than the current UTC time, then pass those timestamps to private max and min helpers.
 * TotalTelemetryCount instead lists the readings explicitly and counts how many flags are true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using DalleVik.Portable.Models.ConnectedVehicle.Telemetry;

namespace DalleVik.Portable.Extensions
{
    public static class VehicleTelemetryExtensions
    {
        public static DateTime? LatestTimeStamp(this VehicleTelemetry telemetry)
        {
            if (telemetry == null)
            {
                return null;
            }

            // Reflection picks up any property whose value is a TelemetryBase. A reading added to
            // VehicleTelemetry is therefore included here without changing this method, unlike in
            // TotalTelemetryCount.
            PropertyInfo[] properties = (typeof(VehicleTelemetry).GetProperties());

            var dateTimeList = new List<DateTime?>();
            foreach (PropertyInfo property in properties)
            {
                if (property.GetValue(telemetry) is TelemetryBase telemetryItem && telemetryItem != null)
                {
                    DateTime? dateTimeItem = telemetryItem.TimestampUTCDateTime;
                    if (dateTimeItem != null)
                    {
                        dateTimeItem = telemetryItem?.TimestampUTCDateTime;
                        var now = DateTime.Now.ToUniversalTime();
                        // Future timestamps are dropped. With now at 11:00 UTC, readings at 10:00,
                        // 10:05 and 12:00 give 10:05 as the latest.
                        if (dateTimeItem <= now)
                        {
                            dateTimeList.Add(telemetryItem?.TimestampUTCDateTime);
                        }
                    }
                }
            }

            // With no qualifying readings the list is empty, and the helper returns null.
            return LatestTimeStamp(dateTimeList.ToArray());
        }

        public static DateTime? OldestTimeStamp(this VehicleTelemetry telemetry)
        {
            if (telemetry == null)
            {
                return null;
            }

            // Uses the same filter as LatestTimeStamp. In the 10:00, 10:05, 12:00 example at 11:00
            // UTC, this method returns 10:00.
            PropertyInfo[] properties = (typeof(VehicleTelemetry).GetProperties());

            var dateTimeList = new List<DateTime?>();
            foreach (PropertyInfo property in properties)
            {
                if (property.GetValue(telemetry) is TelemetryBase telemetryItem && telemetryItem != null)
                {
                    DateTime? dateTimeItem = telemetryItem.TimestampUTCDateTime;
                    if (dateTimeItem != null)
                    {
                        dateTimeItem = telemetryItem?.TimestampUTCDateTime;
                        var now = DateTime.Now.ToUniversalTime();
                        if (dateTimeItem <= now)
                        {
                            dateTimeList.Add(telemetryItem?.TimestampUTCDateTime);
                        }
                    }
                }
            }

            return OldestTimeStamp(dateTimeList.ToArray());
        }

        public static int TotalTelemetryCount(this VehicleTelemetry telemetry)
        {
            if (telemetry == null)
            {
                return 0;
            }

            // Each of the first twelve readings gives either null, when the property is null, or
            // its HasValue result; CountTrueFlags ignores the nulls. The six EV values count when
            // they are merely non-null. The exception is EvChargeStatus, which counts only if its
            // value is in EVChargeStatusShowCodes. The result therefore ranges from 0 to 18.
            int count = CountTrueFlags(
                telemetry.AmbientAirTemperature?.HasValue(),
                telemetry.CarBatteryVoltage?.HasValue(),
                telemetry.EngineFuelRate?.HasValue(),
                telemetry.EngineOilLevel?.HasValue(),
                telemetry.EngineOilTemp?.HasValue(),
                telemetry.FuelEconomy?.HasValue(),
                telemetry.FuelLevel?.HasValue(),
                telemetry.Odometer?.HasValue(),
                telemetry.Speed?.HasValue(),
                telemetry.TimeSinceEngineStart?.HasValue(),
                telemetry.TirePressure?.HasValue(),
                telemetry.TotalEngineRuntime?.HasValue(),
                telemetry.EvChargeStatus != null && VehicleTelemetry.EVChargeStatusShowCodes.Contains(telemetry.EvChargeStatus.Value),
                telemetry.EvRange != null,
                telemetry.EvSOC != null,
                telemetry.EvChargeTimeRemaining != null,
                telemetry.EvChargingRatePower != null,
                telemetry.EvVehicleEfficiencySinceLastCharge != null);
            if (count < 0) count = 0;

            return count;
        }

        /// <summary>
        /// Counts the extracted flags that are True.
        /// </summary>
        /// <returns>The true flags.</returns>
        /// <param name="hasValueParams">Has value parameters.</param>
        static int CountTrueFlags(params bool?[] hasValueParams) =>
            hasValueParams?.Where(hasValueFlag => hasValueFlag != null)?.Count(hasValueFlag => hasValueFlag == true) ?? 0;


        /// <summary>
        /// Returns the largest timestamp, or null for a null or empty array. While the result is
        /// still null, the next element is taken as is; once it is set, later nulls are skipped. So
        /// { null, 9:00, 8:00 } gives 9:00.
        /// </summary>
        static DateTime? LatestTimeStamp(params DateTime?[] dateTimesParams)
        {
            if (dateTimesParams == null)
            {
                return null;
            }

            DateTime? resultTimeStamp = null;

            foreach (DateTime? dateTime in dateTimesParams)
            {
                if (resultTimeStamp == null)
                {
                    resultTimeStamp = dateTime;
                }
                else if (dateTime != null)
                {
                    if (dateTime > resultTimeStamp)
                    {
                        resultTimeStamp = dateTime;
                    }
                }
            }

            return resultTimeStamp;
        }

        /// <summary>
        /// Mirror of LatestTimeStamp that keeps the smallest value instead; { 9:00, null, 8:00 }
        /// gives 8:00.
        /// </summary>
        static DateTime? OldestTimeStamp(params DateTime?[] dateTimesParams)
        {
            if (dateTimesParams == null)
            {
                return null;
            }

            DateTime? resultTimeStamp = null;

            foreach (DateTime? dateTime in dateTimesParams)
            {
                if (resultTimeStamp == null)
                {
                    resultTimeStamp = dateTime;
                }
                else if (dateTime != null)
                {
                    if (dateTime < resultTimeStamp)
                    {
                        resultTimeStamp = dateTime;
                    }
                }
            }

            return resultTimeStamp;
        }
    }
}
