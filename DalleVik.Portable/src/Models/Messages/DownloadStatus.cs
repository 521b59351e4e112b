/*
 * Download outcomes, with a separate result for reaching the tile limit.
 */
namespace DalleVik.Portable.Models.Messages
{
    public enum DownloadStatus
    {
        Failed,
        Complete,
        TileLimitReached
    }
}
