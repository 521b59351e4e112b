/*
 * Holds a global estimated-time switch; row spacing is 15 when it is on, 0 when it is off.
 */
namespace DalleVik.Portable.Models
{
    public static class PlannedRideDisplaySettings
    {
        public static bool EstTimeOn { get; set; }

        public static double RowSpacing => EstTimeOn ? 15.0 : 0;
    }
}
