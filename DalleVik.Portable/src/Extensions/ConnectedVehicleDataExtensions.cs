/*
 * Reads the newest and oldest telemetry timestamps from connected data when its telemetry
 * properties are a VehicleTelemetry. A null source, null properties or any other telemetry type
 * give null, because of the null-conditional access followed by the as cast.
 */
using DalleVik.Portable.Models;
using System;
using DalleVik.Portable.Models.ConnectedVehicle.Telemetry;

namespace DalleVik.Portable.Extensions
{
    public static class ConnectedVehicleDataExtensions
    {
        public static DateTime? LatestTimeStamp(this IConnectedData connectedData)
        {
            VehicleTelemetry vt = connectedData?.ConnectedTelemetryProperties as VehicleTelemetry;

            if (vt != null)
                return vt.LatestTimeStamp();

            return null;
        }

        public static DateTime? OldestTimeStamp(this IConnectedData connectedData)
        {
            VehicleTelemetry vt = connectedData?.ConnectedTelemetryProperties as VehicleTelemetry;

            if (vt != null)
                return vt.OldestTimeStamp();

            return null;
        }
    }
}
