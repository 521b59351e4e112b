/*
 * Maps each VehicleBrand to a VehicleClassCode and asks that class code for the device profile
 * icon, the tab icon or the map vehicle type. A brand without a mapping gives null from every
 * lookup instead of throwing.
 */
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Extensions
{
    /// <summary>
    /// A brand shows the icons of the vehicle class it makes.
    /// </summary>
    public static class VehicleBrandExtensions
    {
        public static string GetDeviceProfileIcon(this VehicleBrand brand) => ClassCode(brand)?.GetDeviceProfileIcon();

        public static string GetTabIcon(this VehicleBrand brand) => ClassCode(brand)?.GetTabIcon();

        public static string GetVehicleMapBoxType(this VehicleBrand brand) => ClassCode(brand)?.GetVehicleMapBoxType();

        /// <summary>
        /// GEM maps to LEV and Sportsman to ATV, so the brand name is not always the code. Unlisted
        /// brands fall to default and return null.
        /// </summary>
        static VehicleClassCode? ClassCode(VehicleBrand brand)
        {
            switch (brand)
            {
                case VehicleBrand.ACE: return VehicleClassCode.ACE;
                case VehicleBrand.GEM: return VehicleClassCode.LEV;
                case VehicleBrand.General: return VehicleClassCode.GRL;
                case VehicleBrand.Indian: return VehicleClassCode.IND;
                case VehicleBrand.Ranger: return VehicleClassCode.RGR;
                case VehicleBrand.RZR: return VehicleClassCode.RZR;
                case VehicleBrand.Slingshot: return VehicleClassCode.SLG;
                case VehicleBrand.Snow: return VehicleClassCode.SNO;
                case VehicleBrand.Sportsman: return VehicleClassCode.ATV;
                case VehicleBrand.Victory: return VehicleClassCode.VIC;
                default: return null;
            }
        }
    }
}
