/*
 * Kinds of maintenance record; Unspecified, value 0, is the only member.
 */
namespace DalleVik.Portable.Models
{
    public enum MaintenanceRecordType
    {
        Unspecified
    }
}
