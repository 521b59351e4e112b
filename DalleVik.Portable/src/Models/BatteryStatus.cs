/*
 * Battery charging states with explicit codes; Unknown is zero, so an unset value reads as
 * Unknown.
 */
namespace DalleVik.Portable.Models
{
    public enum BatteryStatus
    {
        Unknown = 0,
        Charging = 1,
        Full = 2,
        Unplugged = 3,
        NotCharging = 4,
        Discharging = 5
    }
}
