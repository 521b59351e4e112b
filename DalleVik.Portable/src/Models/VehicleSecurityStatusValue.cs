/*
 * Unknown is zero, so default(VehicleSecurityStatusValue) yields Unknown, not Pending.
 */
namespace DalleVik.Portable.Models
{
    public enum VehicleSecurityStatusValue
    {
        Unknown,
        Pending,
        Success
    }
}
