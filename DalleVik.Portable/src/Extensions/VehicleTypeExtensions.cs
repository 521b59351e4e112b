/*
 * Maps a VehicleType to its gauge layout and to the image file names for its home tab and its
 * center-on-vehicle map button. Each method is a switch, and types it does not list get null, so
 * callers must handle a missing layout or icon. The groupings differ between methods: GEM has its
 * own tab icon and shares the ORV map icon, but has no gauge layout.
 */
using FFImageLoading.Svg.Forms;

using DalleVik.Portable.Managers;
using DalleVik.Portable.Models.Gauge;

namespace DalleVik.Portable.Extensions
{
    public static class VehicleTypeExtensions
    {
        /// <summary>
        /// SnowGeneric and GEM, like any unlisted type, return null, meaning no gauge layout. Snow
        /// gets the SNO layout.
        /// </summary>
        public static GaugeConfigurationType? GetGaugeConfiguration(this VehicleType vehicleType)
        {
            switch (vehicleType)
            {
                // ORV, UTV, RZR, and ATV
                case VehicleType.ATV:
                case VehicleType.ORV:
                case VehicleType.RZR:
                case VehicleType.UTV:
                    return GaugeConfigurationType.ORV;

                case VehicleType.Snow:
                    return GaugeConfigurationType.SNO;

                case VehicleType.SnowGeneric:
                    return null;

                case VehicleType.IND:
                case VehicleType.VIC:
                case VehicleType.Motorcycle:
                    return GaugeConfigurationType.IND;

                // Slingshot
                case VehicleType.SS:
                    return GaugeConfigurationType.SLG;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds "TabBarHome" + name + ".png". For example, UTV gives "TabBarHomeRanger.png", and
        /// both snow types give "TabBarHomeSled.png". An unlisted type returns null instead of a
        /// malformed name.
        /// </summary>
        public static string GetTabIcon(this VehicleType vehicleType)
        {
            string tabIconValue = null;
            switch (vehicleType)
            {
                case VehicleType.ORV:
                    tabIconValue = "ORV";
                    break;
                case VehicleType.RZR:
                    tabIconValue = "RZR";
                    break;
                case VehicleType.ATV:
                    tabIconValue = "ATV";
                    break;
                case VehicleType.UTV:
                    tabIconValue = "Ranger";
                    break;
                case VehicleType.Snow:
                case VehicleType.SnowGeneric:
                    tabIconValue = "Sled";
                    break;
                case VehicleType.IND:
                case VehicleType.VIC:
                case VehicleType.Motorcycle:
                    tabIconValue = "Midsize";
                    break;
                case VehicleType.SS:
                    tabIconValue = "Slingshot";
                    break;
                case VehicleType.GEM:
                    tabIconValue = "GEM";
                    break;
            }

            if (tabIconValue == null)
            {
                return null;
            }

            return $"TabBarHome{tabIconValue}.png";
        }

        /// <summary>
        /// Builds "IconCenterOnMy" + name + ".png"; for example, Motorcycle gives
        /// "IconCenterOnMyBike.png". RZR, UTV and GEM reuse the ORV icon, while ATV keeps its own,
        /// and unlisted types return null.
        /// </summary>
        public static string GetLocateVehicleIcon(this VehicleType vehicleType)
        {
            string locateVehicleIconValue = null;
            switch (vehicleType)
            {
                case VehicleType.ATV:
                    locateVehicleIconValue = "ATV";
                    break;
                case VehicleType.ORV:
                case VehicleType.GEM:
                case VehicleType.RZR:
                case VehicleType.UTV:
                    locateVehicleIconValue = "ORV";
                    break;
                case VehicleType.Snow:
                case VehicleType.SnowGeneric:
                    locateVehicleIconValue = "Sled";
                    break;
                case VehicleType.IND:
                case VehicleType.VIC:
                case VehicleType.Motorcycle:
                    locateVehicleIconValue = "Bike";
                    break;
                case VehicleType.SS:
                    locateVehicleIconValue = "Slingshot";
                    break;
            }

            if (locateVehicleIconValue == null)
            {
                return null;
            }

            return $"IconCenterOnMy{locateVehicleIconValue}.png";
        }
    }
}
