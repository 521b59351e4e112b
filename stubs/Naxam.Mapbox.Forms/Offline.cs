// Stand-in for the offline map packs of Naxam.Mapbox.Forms (Naxam.Controls.Forms.IOfflineStorageService and its data).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Naxam.Mapbox;

namespace Naxam.Controls.Forms
{
    public interface IOfflineStorageService
    {
        event EventHandler<OSSEventArgs> OfflinePackProgressChanged;
        event EventHandler<OSSErrorEventArgs> OfflinePackGotError;
        event EventHandler<OSSMaximumMapboxTilesReachedEventArgs> MaximumMapboxTilesReached;

        Task<OfflinePack> DownloadMap(OfflinePackRegion region, Dictionary<string, string> packInfo);
        Task<OfflinePack[]> GetPacks();
        Task<bool> RemovePack(OfflinePack pack);
        void RequestPackProgress(OfflinePack pack);
        Task<bool> Resume(OfflinePack pack);
        Task<bool> SuspendPack(OfflinePack pack);
    }

    public enum OfflinePackState
    {
        Unknown,
        Inactive,
        Active,
        Complete,
    }

    public class OfflinePackRegion
    {
        public string StyleURL { get; set; }
        public LatLngBounds Bounds { get; set; }
        public double MaximumZoomLevel { get; set; }
        public double MinimumZoomLevel { get; set; }
    }

    public class OfflinePackProgress
    {
        public ulong CountOfResourcesCompleted { get; set; }
        public ulong CountOfResourcesExpected { get; set; }
        public ulong CountOfBytesCompleted { get; set; }
        public ulong CountOfTilesCompleted { get; set; }
    }

    public class OfflinePack
    {
        public Dictionary<string, string> Info { get; set; }
        public OfflinePackRegion Region { get; set; }
        public OfflinePackProgress Progress { get; set; }
        public OfflinePackState State { get; set; }
    }

    public class OSSEventArgs : EventArgs
    {
        public OfflinePack OfflinePack { get; set; }
    }

    public class OSSErrorEventArgs : OSSEventArgs
    {
        public string ErrorMessage { get; set; }
    }

    public class OSSMaximumMapboxTilesReachedEventArgs : OSSEventArgs
    {
        public ulong MaximumCount { get; set; }
    }
}
