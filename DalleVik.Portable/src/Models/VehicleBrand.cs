/*
 * Vehicle brands; ACE is declared first, so it is the zero default.
 */
namespace DalleVik.Portable.Models
{
    public enum VehicleBrand
    {
        ACE,
        GEM,
        General,
        Indian,
        Other,
        Ranger,
        RZR,
        Slingshot,
        Snow,
        Sportsman,
        Victory
    }
}
