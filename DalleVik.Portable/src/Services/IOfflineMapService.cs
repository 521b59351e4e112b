/*
 * Offline map contract built around OfflineMaps, an observable collection that bindings can watch.
 * Starting a download takes a Bounds region and a byte-array snapshot. Delete, resume and pause
 * act on one OfflineMap entry and report a bool, and CanDownloadMap answers for a region
 * synchronously.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Service to manage Offline Maps
    /// </summary>
    public interface IOfflineMapService
    {
        ObservableCollection<OfflineMap> OfflineMaps { get; }
        bool OnlyDownloadOnWiFi { get; }
        Task StartMapDownload(Bounds region, byte[] snapshot);
        Task<bool> DeleteOfflineMap(OfflineMap offlineMap);
        Task<bool> ResumeMapDownload(OfflineMap offlineMap);
        Task<bool> PauseMapDownload(OfflineMap offlineMap);

        Task StartMonitoringMapDownloadProgress();
        void StopMonitoringMapDownloadProgress();

        Task Initialize();

        bool CanDownloadMap(Bounds bounds);
    }
}
