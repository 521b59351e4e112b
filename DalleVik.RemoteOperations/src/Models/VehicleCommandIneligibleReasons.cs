/*
 * Reasons a command may be ineligible, with None as zero.
 */
namespace DalleVik.RemoteOperations.Models
{
    public enum VehicleCommandIneligibleReasons
    {
        None = 0,
        LastExecutionDate = 1
    }
}
