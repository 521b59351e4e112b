/*
 * Maps each VehicleClassCode to the image file names and type strings the UI shows for that class:
 * location markers, a map type string, a gauge layout, tab bar icons and device profile icons.
 * Each method is an independent switch that groups codes into families (IND/VIC, SLG, SNO/TSL,
 * ATV/ACE and the remaining off-road codes), but the grouping differs slightly per method. Any
 * code no case lists yields null. The tab and locate icon methods are the class-code step of the
 * ?? fallback chains in VehicleExtensions, which rely on that null.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Gauge;

namespace DalleVik.Portable.Extensions
{
    public static class VehicleClassCodeExtensions
    {
        /// <summary>
        /// A missing value gives null; a present one gets exactly the result of the non-nullable
        /// overload.
        /// </summary>
        public static string GetLocationIcon(this VehicleClassCode? classCode, bool getEncircledIcon = false)
        {
            if (classCode.HasValue) {
                return GetLocationIcon(classCode.Value, getEncircledIcon);
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// getEncircledIcon selects the small circled "…Small.png" variant instead of the
        /// "IconCenterOn….png" marker; for example ATV with true gives "IconMyATVSmall.png" and
        /// with false "IconCenterOnMyATV.png". Codes not listed return null.
        /// </summary>
        public static string GetLocationIcon(this VehicleClassCode classCode, bool getEncircledIcon = false)
        {
            switch(classCode)
            {
                case VehicleClassCode.IND:
                case VehicleClassCode.VIC:
                    return getEncircledIcon ? "IconMyBikeSmall.png" : "IconCenterOnMyBike.png";
                case VehicleClassCode.SLG:
                    return getEncircledIcon ? "IconMySlingshotSmall.png" : "IconCenterOnMySlingshot.png";
                case VehicleClassCode.SNO:
                case VehicleClassCode.TSL:
                    return getEncircledIcon ? "IconMySledSmall.png" : "IconCenterOnMySled.png";
                case VehicleClassCode.ATV:
                case VehicleClassCode.ACE:
                    return getEncircledIcon ? "IconMyATVSmall.png" : "IconCenterOnMyATV.png";
                // These six codes share the ORV marker, while ATV and ACE above keep their own ATV
                // marker.
                case VehicleClassCode.RZR:
                case VehicleClassCode.LEV:
                case VehicleClassCode.COM:
                case VehicleClassCode.RGR:
                case VehicleClassCode.ORV:
                case VehicleClassCode.GRL:
                    return getEncircledIcon ? "IconMyORVSmall.png" : "IconCenterOnMyORV.png";
                default:
                    return null;
            }
        }

        /// <summary>
        /// The strings are returned exactly as written and differ in case, for example "Bike"
        /// versus "SLED", so a comparison against them has to match that case.
        /// </summary>
        public static string GetVehicleMapBoxType(this VehicleClassCode classCode)
        {
            switch(classCode)
            {
                case VehicleClassCode.IND:
                case VehicleClassCode.VIC:
                    return "Bike";
                case VehicleClassCode.SLG:
                    return "Slingshot";
                case VehicleClassCode.SNO:
                case VehicleClassCode.TSL:
                    return "SLED";
                case VehicleClassCode.ATV:
                case VehicleClassCode.ACE:
                    return "ATV";
                case VehicleClassCode.RZR:
                case VehicleClassCode.LEV:
                case VehicleClassCode.COM:
                case VehicleClassCode.RGR:
                case VehicleClassCode.ORV:
                case VehicleClassCode.GRL:
                    return "ORV";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Null means no gauge layout: SNO and TSL return it explicitly, and any unlisted code
        /// returns it through default. Unlike the location icons, ATV and ACE share the ORV layout
        /// here.
        /// </summary>
        public static GaugeConfigurationType? GetGaugeConfiguration(this VehicleClassCode classCode)
        {
            switch(classCode)
            {
                case VehicleClassCode.RZR:
                case VehicleClassCode.LEV:
                case VehicleClassCode.COM:
                case VehicleClassCode.RGR:
                case VehicleClassCode.ATV:
                case VehicleClassCode.ORV:
                case VehicleClassCode.ACE:
                case VehicleClassCode.GRL:
                    return GaugeConfigurationType.ORV;
                case VehicleClassCode.IND:
                case VehicleClassCode.VIC:
                    return GaugeConfigurationType.IND;
                case VehicleClassCode.SLG:
                    return GaugeConfigurationType.SLG;
                case VehicleClassCode.SNO:
                case VehicleClassCode.TSL:
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds "TabBarHome{name}.png" from a per-code name, so COM and RGR both become
        /// "TabBarHomeRanger.png". Most codes get a name of their own here; only ACE and ORV share
        /// "ORV", and COM and RGR share "Ranger".
        /// </summary>
        public static string GetTabIcon(this VehicleClassCode classCode)
        {
            string icon = null;
            switch (classCode)
            {
                case VehicleClassCode.ACE:
                    icon = "ORV";
                    break;
                case VehicleClassCode.ATV:
                    icon = "ATV";
                    break;
                case VehicleClassCode.GRL:
                    icon = "General";
                    break;
                case VehicleClassCode.LEV:
                    icon = "GEM";
                    break;
                case VehicleClassCode.ORV:
                    icon = "ORV";
                    break;
                case VehicleClassCode.COM:
                case VehicleClassCode.RGR:
                    icon = "Ranger";
                    break;
                case VehicleClassCode.RZR:
                    icon = "RZR";
                    break;
                case VehicleClassCode.IND:
                    icon = "Midsize";
                    break;
                case VehicleClassCode.VIC:
                    icon = "Heavyweight";
                    break;
                case VehicleClassCode.SLG:
                    icon = "Slingshot";
                    break;
                case VehicleClassCode.SNO:
                    icon = "Sled";
                    break;
                case VehicleClassCode.TSL:
                    icon = "Timbersled";
                    break;
            }

            // An unmatched code leaves icon null, and null is returned rather than
            // "TabBarHome.png", so Vehicle.GetTabIcon can move on to its next ?? source.
            if (icon == null)
            {
                return null;
            }

            return $"TabBarHome{icon}.png";
        }

        /// <summary>
        /// Builds "IconCenterOnMy{name}.png". This mostly matches the non-encircled
        /// GetLocationIcon, but ACE differs: here it gets the ORV marker, while GetLocationIcon
        /// gives it the ATV marker.
        /// </summary>
        public static string GetLocateVehicleIcon(this VehicleClassCode classCode)
        {
            string icon = null;
            switch (classCode)
            {
                case VehicleClassCode.ATV:
                    icon = "ATV";
                    break;
                case VehicleClassCode.RZR:
                case VehicleClassCode.LEV:
                case VehicleClassCode.COM:
                case VehicleClassCode.RGR:
                case VehicleClassCode.ORV:
                case VehicleClassCode.ACE:
                case VehicleClassCode.GRL:
                    icon = "ORV";
                    break;
                case VehicleClassCode.SNO:
                case VehicleClassCode.TSL:
                    icon = "Sled";
                    break;
                case VehicleClassCode.IND:
                case VehicleClassCode.VIC:
                    icon = "Bike";
                    break;
                case VehicleClassCode.SLG:
                    icon = "Slingshot";
                    break;
            }

            // Returning null for an unmatched code, rather than a partial file name, keeps the ??
            // chain in Vehicle.GetLocateVehicleIcon working.
            if (icon == null)
            {
                return null;
            }

            return $"IconCenterOnMy{icon}.png";
        }

        /// <summary>
        /// This split of the off-road family differs from the others: RGR and GRL get their own
        /// icons, while RZR, LEV, COM and ORV share the RZR icon. COM shows the RZR icon here but
        /// the Ranger tab icon in GetTabIcon.
        /// </summary>
        public static string GetDeviceProfileIcon(this VehicleClassCode classCode)
        {
            switch (classCode)
            {
                case VehicleClassCode.IND:
                case VehicleClassCode.VIC:
                    return "IconDeviceProfileBike.png";
                case VehicleClassCode.SLG:
                    return "IconDeviceProfileSlingshot.png";
                case VehicleClassCode.SNO:
                case VehicleClassCode.TSL:
                    return "IconDeviceProfileSnow.png";
                case VehicleClassCode.ATV:
                case VehicleClassCode.ACE:
                    return "IconDeviceProfileATV.png";
                case VehicleClassCode.RGR:
                    return "IconDeviceProfileRanger.png";
                case VehicleClassCode.GRL:
                    return "IconDeviceProfileGeneral.png";
                case VehicleClassCode.RZR:
                case VehicleClassCode.LEV:
                case VehicleClassCode.COM:
                case VehicleClassCode.ORV:
                    return "IconDeviceProfileRZR.png";
                default:
                    return null;
            }
        }
    }
}
