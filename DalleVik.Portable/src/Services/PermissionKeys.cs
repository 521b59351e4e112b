/*
 * Holds the permission key strings as constants and exposes a fixed subset of them as the
 * connected-vehicle permission list.
 */
using System;
using System.Collections.Generic;

namespace DalleVik.Portable.Services
{
    public static class PermissionKeys
    {
        public const string PhysicalAccessKey = "physical_access";
        public const string ViewLocationAlertsKey = "view_active_alerts";
        public const string ViewVehicleSecurityKey = "view_vehicle_security";
        public const string ManageVehicleSecurityKey = "manage_vehicle_security";
        public const string ViewLocationKey = "view_location";
        public const string ViewDiagnosticsKey = "view_vehicle_diagnostic";
        public const string ManageDiagnosticsKey = "manage_vehicle_diagnostic";
        public const string ViewTelemetryKey = "view_telemetry";
        public const string ViewLocationSecurityKey = "view_vehicle_settings";
        public const string ManageLocationSecurityKey = "manage_vehicle_settings";
        public const string ViewSubscriptionsKey = "view_subscriptions";

        /// <summary>
        /// Returns the same List instance on every access; the Lazy below builds it on first use.
        /// </summary>
        public static List<string> KnownConnectedVehiclePermissions =>
            knownConnectedVehiclePermissions.Value;

        /// <summary>
        /// Lists five keys. PhysicalAccessKey, the vehicle-security keys, the vehicle-settings keys
        /// and ViewSubscriptionsKey are not part of it.
        /// </summary>
        static Lazy<List<string>> knownConnectedVehiclePermissions = new Lazy<List<string>>(() =>
            new List<string>
            {
                ViewLocationAlertsKey,
                ManageDiagnosticsKey,
                ViewDiagnosticsKey,
                ViewLocationKey,
                ViewTelemetryKey
            });
    }
}
