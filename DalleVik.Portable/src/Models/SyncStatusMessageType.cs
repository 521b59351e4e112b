/*
 * Sync status messages: failed, started or succeeded.
 */
namespace DalleVik.Portable.Models
{
    public enum SyncStatusMessageType
    {
        Failed,
        Started,
        Succeeded
    }
}
