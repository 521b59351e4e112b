/*
 * Maps each AppSku vehicle line to the assets and labels tied to it: map location icon file names,
 * a vehicle type string, the app display name and a device profile icon. VIC and IND share the
 * bike assets, and ORV and GEM share the off-road ones. Any SKU not named in a switch yields null,
 * except in GetAppName, which falls back to the default name.
 */
using DalleVik.Portable.Services;

namespace DalleVik.Portable.Extensions
{
    public static class AppSkuExtensions
    {
        /// <summary>
        /// Nullable overload: it delegates to the non-nullable one when a value is present, so a
        /// missing SKU gives null instead of throwing.
        /// </summary>
        public static string GetLocationIcon(this AppSku? appSku, bool getEncircleIcon = false)
        {
            if (appSku.HasValue)
                return GetLocationIcon(appSku.Value, getEncircleIcon);

            return null;
        }

        /// <summary>
        /// getEncircledIcon selects the small encircled variant; otherwise the center-on-my-vehicle
        /// icon is returned. For example, SLG with true gives IconMySlingshotSmall.png.
        /// </summary>
        public static string GetLocationIcon(this AppSku appSku, bool getEncircledIcon = false)
        {
            switch (appSku)
            {
                case AppSku.VIC:
                case AppSku.IND:                    
                    return getEncircledIcon ? "IconMyBikeSmall.png" : "IconCenterOnMyBike.png";
                case AppSku.SLG:
                    return getEncircledIcon ? "IconMySlingshotSmall.png" : "IconCenterOnMySlingshot.png";
                case AppSku.SNO:
                    return getEncircledIcon ? "IconMySledSmall.png" : "IconCenterOnMySled.png";
                case AppSku.ORV:
                case AppSku.GEM:
                    return getEncircledIcon ? "IconMyORVSmall.png" : "IconCenterOnMyORV.png";
            }

            return null;
        }

        /// <summary>
        /// Returns the vehicle type label used by the map; SNO maps to the upper-case "SLED".
        /// </summary>
        public static string GetVehicleMapBoxType(this AppSku appSku)
        {
            switch (appSku)
            {
                case AppSku.VIC:
                case AppSku.IND:
                    return "Bike";
                case AppSku.SLG:
                    return "Slingshot";
                case AppSku.SNO:
                    return "SLED";
                case AppSku.ORV:
                case AppSku.GEM:
                    return "ORV";
            }

            return null;
        }

        /// <summary>
        /// Only IND and SLG have their own resource strings; any other value, including VIC, ORV,
        /// SNO and GEM, gets the default one.
        /// </summary>
        public static string GetAppName(this AppSku appSku)
        {
            switch (appSku)
            {
                case AppSku.IND:
                    return StringResources.IndianRideCommand;
                case AppSku.SLG:
                    return StringResources.SlingshotRideCommand;
                default:
                    return StringResources.PolarisRideCommand;
            }
        }

        public static string GetDeviceProfileIcon(this AppSku appSku)
        {
            switch (appSku)
            {
                case AppSku.VIC:
                case AppSku.IND:
                    return "IconDeviceProfileBike.png";
                case AppSku.SLG:
                    return "IconDeviceProfileSlingshot.png";
                case AppSku.SNO:
                    return "IconDeviceProfileSnow.png";
                case AppSku.ORV:
                case AppSku.GEM:
                    return "IconDeviceProfileRZR.png";
            }

            return null;
        }
    }
}
