/*
 * Unknown is listed first, so it is zero and the enum's default value.
 */
namespace DalleVik.Portable.Models
{
    public enum VehicleSecurityStateValue
    {
        Unknown,
        On,
        Off
    }
}
