/*
 * States of an offline map area: available, selected, or downloading.
 */
namespace DalleVik.Portable.Models
{
    public enum OfflineMapDownloadStatus
    {
        AvailableForDownload,
        Selected,
        Downloading
    }
}
