/*
 * Command priorities numbered by order, from Unknown at zero through Low at four.
 */
namespace DalleVik.RemoteOperations.Models
{
    public enum VehicleCommandPriorities
    {
        Unknown,
        ASAP,
        High,
        Medium,
        Low
    }
}
