/*
 * Derives display and behaviour values for a Vehicle and its connected-vehicle data: brand strings
 * for URLs, telemetry capability, tab and locate icons, speed from location reports,
 * ignition-security state and remote-command status checks. The icon methods first try the
 * vehicle's own data (series, model, class code, vehicle type, brand). They then fall back to
 * values keyed on the global AppConfig.AppSku, so the same vehicle can produce different icons in
 * different app builds. The CalculateSpeed overloads funnel from a vehicle to its connected data,
 * or from an active alert, down to the location-list overload, which is the only one that computes
 * anything. Server status strings are compared case-insensitively under the invariant culture.
 */
using System;
using System.Linq;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.RemoteOperations;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity;
using DalleVik.Portable.Models.Units;
using DalleVik.RemoteOperations.Contracts;

namespace DalleVik.Portable.Extensions
{
    public static class VehicleExtensions
    {
        /// <summary>
        /// The SKU of the app that serves this garage member.
        /// </summary>
        public static AppSku GetLogicalAppSku(this IGarageable garageable) => garageable.AppSku;

        /// <summary>
        /// Uses the brand enum's name: "Sportsman" becomes "atv", "Snow" becomes "snowmobiles", and
        /// any other name is lower-cased, so RZR gives "rzr". A null vehicle gives an empty string.
        /// </summary>
        public static string GetBrandForURL(this Vehicle vehicle)
        {
            if(vehicle == null)
            {
                return string.Empty;
            }

            var brand = vehicle.Brand;
            if (brand.ToString() == "Sportsman")
            {
                return "atv";
            }
            else if (brand.ToString() == "Snow")
            {
                return "snowmobiles";
            } 

            return brand.ToString().ToLower();
        }

        /// <summary>
        /// General and Ranger both map to "rgr". Other, a null brand and any brand not in the
        /// switch all give an empty string.
        /// </summary>
        public static string GetShortBrandForURL(this Vehicle vehicle)
        {
            if(vehicle == null)
            {
                return string.Empty;
            }

            var brand = vehicle.Brand;
            if(brand != null)
            {
                switch(brand.Value)
                {
                    case VehicleBrand.ACE:
                        return "ace";
                    case VehicleBrand.GEM:
                        return "gem";
                    case VehicleBrand.General:
                        return "rgr";
                    case VehicleBrand.Indian:
                        return "ind";
                    case VehicleBrand.Other:
                        return string.Empty;
                    case VehicleBrand.Ranger:
                        return "rgr";
                    case VehicleBrand.RZR:
                        return "rzr";
                    case VehicleBrand.Slingshot:
                        return "slg";
                    case VehicleBrand.Snow:
                        return "sno";
                    case VehicleBrand.Sportsman:
                        return "atv";
                    case VehicleBrand.Victory:
                        return "vic";
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Outside production, or in the IND and SLG app SKUs, having connected telemetry
        /// properties is enough to return true. In every other case, including when those
        /// properties are absent, the answer is whether DisplayType is non-blank.
        /// </summary>
        public static bool IsTelemetryCapable(this Vehicle vehicle)
        {
            if(vehicle == null)
            {
                return false;
            }
            
            if (AppConfig.Environment != AppEnvironment.Prod || AppConfig.AppSku == AppSku.IND || AppConfig.AppSku == AppSku.SLG)
            {
                if (vehicle.ConnectedDataProperties?.ConnectedTelemetryProperties != null)
                {
                    return true;
                }   
            }
            return !string.IsNullOrWhiteSpace(vehicle.DisplayType);
        }

        /// <summary>
        /// Resolution order: the Indian/motorcycle series or model rules, then the class code,
        /// vehicle type and brand tab icons, then a default per app SKU. Null comes back only when
        /// all of these fail and the SKU is none of ORV, IND or SLG.
        /// </summary>
        public static string GetTabIcon(this Vehicle vehicle)
        {
            string icon = null;
            if(vehicle != null)
            {
                if(vehicle.VehicleType == VehicleType.IND || vehicle.VehicleType == VehicleType.Motorcycle)
                {
                    // SeriesCode is lower-cased so "Touring" still selects the heavyweight icon
                    // and "Cruiser" the midsize one. The model check for "ftr", in any case, runs
                    // only when neither series pair matched.
                    var seriesCode = vehicle.SeriesCode?.ToLower();
                    if(seriesCode == "bagger" || seriesCode == "touring")
                    {
                        icon = "TabBarHomeHeavyweight.png";
                    }
                    else if(seriesCode == "mid-size" || seriesCode == "cruiser")
                    {
                        icon = "TabBarHomeMidsize.png";
                    }
                    else if(vehicle.Model?.ToLower().Contains("ftr") ?? false)
                    {
                        icon = "TabBarHomeFTR.png";
                    }
                }

                if(icon == null)
                {
                    // Each ?? step is taken only when the earlier source gives null, either
                    // because the nullable property is missing or because that extension found no
                    // mapping.
                    icon = vehicle.ClassCode?.GetTabIcon() ??
                           vehicle.VehicleType?.GetTabIcon() ??
                           vehicle.Brand?.GetTabIcon();
                }
            }

            if(icon == null)
            {
                switch(AppConfig.AppSku)
                {
                    case AppSku.ORV:
                        icon = "TabBarHomeRZR.png";
                        break;
                    case AppSku.IND:
                        icon = "TabBarHomeMidsize.png";
                        break;
                    case AppSku.SLG:
                        icon = "TabBarHomeSlingshot.png";
                        break;
                }
            }

            return icon;
        }

        public static string GetLocateVehicleIcon(this Vehicle vehicle)
        {
            // In the IND and SLG app SKUs the marker is fixed whatever the vehicle, even a null
            // one.
            if (AppConfig.AppSku == AppSku.IND)
            {
                return "IconCenterOnMyBike.png";
            }
            else if (AppConfig.AppSku == AppSku.SLG)
            {
                return "IconCenterOnMySlingshot.png";
            }
            
            // Otherwise the order is class code, then vehicle type, then the ORV marker as the
            // final default.
            var icon = vehicle?.ClassCode?.GetLocateVehicleIcon() ??
                       vehicle?.VehicleType?.GetLocateVehicleIcon() ??
                       "IconCenterOnMyORV.png";

            // Outside the IND and SLG builds, bike and slingshot markers are replaced with the ORV
            // marker. For example, an IND class code in the ORV app yields
            // "IconCenterOnMyORV.png".
            if(icon == "IconCenterOnMyBike.png" || icon == "IconCenterOnMySlingshot.png")
            {
                icon = "IconCenterOnMyORV.png";
            }

            return icon;
        }

        /// <summary>
        /// Returns zero km/h when the vehicle or its connected data is missing; otherwise the
        /// result comes from the connected-data overload.
        /// </summary>
        public static Speed CalculateSpeed(this Vehicle vehicle, double lastReportSecondsThreshold, double distanceMetersThreshold = 20)
        {
            var speed = Speed.InKilometersPerHour(0);

            if (vehicle?.ConnectedVehicleData == null)
            {
                return speed;
            }

            return CalculateSpeed(vehicle.ConnectedVehicleData, lastReportSecondsThreshold, distanceMetersThreshold);
        }

        public static Speed CalculateSpeed(this ConnectedVehicleData connectedVehicleData, double lastReportSecondsThreshold, double distanceMetersThreshold = 20)
        {
            var speed = Speed.InKilometersPerHour(0);

            // When Locations is null, the lifted comparison null <= 1 is false, so the call
            // continues to the list overload, which itself returns zero for a null list.
            if (connectedVehicleData == null || connectedVehicleData.Locations?.Count() <= 1)
            {
                return speed;
            }

            return CalculateSpeed(connectedVehicleData.Locations, lastReportSecondsThreshold, distanceMetersThreshold);
        }

        public static Speed CalculateSpeed(this ConnectedVehicleActiveAlert activeAlert, double lastReportSecondsThreshold, double distanceMetersThreshold = 20)
        {
            var speed = Speed.InKilometersPerHour(0);

            if (activeAlert == null || activeAlert.Locations?.Count() <= 1)
            {
                return speed;
            }

            return CalculateSpeed(activeAlert.Locations, lastReportSecondsThreshold, distanceMetersThreshold);
        }

        /// <summary>
        /// Speed comes only from the two most recent reports: distance divided by the time between
        /// them, with no averaging over older points.
        /// </summary>
        public static Speed CalculateSpeed(this System.Collections.Generic.IEnumerable<ConnectedVehicleLocation> locations, double lastReportSecondsThreshold, double distanceMetersThreshold = 20)
        {
            var speed = Speed.InKilometersPerHour(0);

            if (locations == null || locations?.Count() <= 1)
            {
                return speed;
            }

            // Sorted newest first, so First() is the latest report and ElementAt(1) the one before
            // it, whatever order the input had.
            var sortedLocations = locations.OrderByDescending(a =>
                a.Time);

            var latestLocation = sortedLocations.First();
            var lastLocation = sortedLocations.ElementAt(1);

            var distance = lastLocation.DistanceTo(latestLocation);

            // A move shorter than distanceMetersThreshold (20 m by default) counts as standing
            // still and returns zero.
            if(distance.Meters < distanceMetersThreshold)
            {
                return speed;
            }

            var timeSinceLastReportTimeSpan = (DateTime.UtcNow - latestLocation.Time);
            var timeBetweenTimeSpan = (latestLocation.Time - lastLocation.Time);

            // The time gap must be positive, which rules out dividing by zero or negative time for
            // equal or reversed timestamps. The latest report's age, measured against
            // DateTime.UtcNow, must also be under lastReportSecondsThreshold. Example: 100 m over
            // 10 s gives 10 m/s (36 km/h); if that report is 30 s old and the threshold is 20, the
            // result is zero.
            if (timeBetweenTimeSpan.TotalSeconds > 0 &&
                timeSinceLastReportTimeSpan.TotalSeconds < lastReportSecondsThreshold)
            {
                speed = Speed.InMetersPerSecond((float) (distance.Meters / timeBetweenTimeSpan.TotalSeconds));
            }

            return speed;
        }

        /// <summary>
        /// Starts from NotAvailableFor(vin) and only overwrites Status, so a null summary, an empty
        /// vin or an unrecognised status all return that default.
        /// </summary>
        public static VehicleIgnitionSecurityStatus ParseVehicleIgnitionSecurityStatus(this IgnitionSecuritySummary ignitionSecuritySummary, string vin)
        {
            var status = VehicleIgnitionSecurityStatus.NotAvailableFor(vin);

            if(ignitionSecuritySummary == null || string.IsNullOrEmpty(vin))
            {
                return status;
            }

            // Because "unknown" is one of the Off strings, an unknown status ends up reported as
            // Off, not left as not available.
            if(ignitionSecuritySummary.IsIgnitionSecurityAvailable())
            {
                if (ignitionSecuritySummary.IsIgnitionSecurityOn())
                {
                    status.Status = IgnitionSecurityStatus.On;
                }
                else if(ignitionSecuritySummary.IsIgnitionSecurityOff())
                {
                    status.Status = IgnitionSecurityStatus.Off;
                }
            }

            return status;
        }

        /// <summary>
        /// Both "locked" and "unlocked" mean the feature is on. A null summary or null status gives
        /// false here and in the other checks below.
        /// </summary>
        public static bool IsIgnitionSecurityOn(this IgnitionSecuritySummary ignitionSecurity)
        {
            return string.Equals(ignitionSecurity?.Status, "locked", StringComparison.InvariantCultureIgnoreCase) ||
                   string.Equals(ignitionSecurity?.Status, "unlocked", StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool IsIgnitionSecurityOff(this IgnitionSecuritySummary ignitionSecurity)
        {
            return string.Equals(ignitionSecurity?.Status, "featureDisabled", StringComparison.InvariantCultureIgnoreCase) ||
                   string.Equals(ignitionSecurity?.Status, "unknown", StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool IsIgnitionSecurityUnknown(this IgnitionSecuritySummary ignitionSecurity)
        {
            return string.Equals(ignitionSecurity?.Status, "unknown", StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool IsIgnitionSecurityAvailable(this IgnitionSecuritySummary ignitionSecurity)
        {
            // True exactly for the four strings "locked", "unlocked", "featureDisabled" and
            // "unknown".
            return ignitionSecurity.IsIgnitionSecurityOn() || ignitionSecurity.IsIgnitionSecurityOff() || ignitionSecurity.IsIgnitionSecurityUnknown();
        }

        /// <summary>
        /// Any of these five in-flight statuses counts as pending; every other value, including
        /// null, does not.
        /// </summary>
        public static bool IsRemoteOperationStatusPending(this RemoteOperation remoteOperation)
        {
            var status = remoteOperation?.Status;

            return string.Equals(status, "sentToVehicle", StringComparison.InvariantCultureIgnoreCase) ||
                   string.Equals(status, "pendingKeyOn", StringComparison.InvariantCultureIgnoreCase) ||
                   string.Equals(status, "pending", StringComparison.InvariantCultureIgnoreCase) ||
                   string.Equals(status, "processing", StringComparison.InvariantCultureIgnoreCase) ||
                   string.Equals(status, "processedOnDevice", StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool IsRemoteOperationStatusFailure(this RemoteOperation remoteOperation)
        {
            // Any value other than "none" counts as a failure, including a null operation or a
            // null FailureReason.
            return !string.Equals(remoteOperation?.FailureReason, "none", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Chooses a content entry ID. In the IND SKU the choice depends on whether ModelId
        /// contains "N25S"; in every other SKU it depends on whether the FCS model platform has the
        /// "IgnitionSecurity" feature enabled. A null platform takes the else branch.
        /// </summary>
        public static string GetCmsContentToShow(this Vehicle vehicle, AppSku appSku)
        {
            var entryID = String.Empty;
            if (appSku == AppSku.IND)
            {
                if (vehicle.ModelId.Contains("N25S"))
                {
                   entryID = "35QF7feERvYDBIWQIwlWpz";
                }
                else
                {
                    entryID = "6go5ad2WIOXZZZcnlf9J5I";
                }
            }
            else
            {
                if (vehicle.FCSModelPlatform != null && vehicle.FCSModelPlatform.IsFeatureEnabled("IgnitionSecurity"))
                {
                    entryID = "6V7Vej6AAa9DWVV3rzSOit";
                }
                else
                {
                    entryID = "14ElCaa9OpV0tRCDznLHoZ";
                }
            }

            return entryID;

        }

        /// <summary>
        /// Uses the same five pending statuses as IsRemoteOperationStatusPending, applied to a
        /// command update contract.
        /// </summary>
        public static bool IsVehicleCommandUpdateContractPending(this VehicleCommandUpdateContract vehicleCommandUpdateContract)
        {
            var status = vehicleCommandUpdateContract?.Status;

            return string.Equals(status, "sentToVehicle", StringComparison.InvariantCultureIgnoreCase) ||
                   string.Equals(status, "pendingKeyOn", StringComparison.InvariantCultureIgnoreCase) ||
                   string.Equals(status, "pending", StringComparison.InvariantCultureIgnoreCase) ||
                   string.Equals(status, "processing", StringComparison.InvariantCultureIgnoreCase) ||
                   string.Equals(status, "processedOnDevice", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// True when ModelId contains "BGE" or "GBE"; the match is case-sensitive.
        /// </summary>
        public static bool IsThorModelId(this Vehicle vehicle)
        {
            if (vehicle == null)
            {
                return false;
            }
            string modelIdFrompath = vehicle.ModelId;
            if (modelIdFrompath.Contains("BGE") || modelIdFrompath.Contains("GBE"))
            {
                return true;
            }

            return false;
        }
        
        private static bool IsRemoteOperationStatusSuccess(this RemoteOperation remoteOperation)
        {
            // Only "success", in any case, counts.
            return string.Equals(remoteOperation?.Status, "success", StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
