// Stands in for the Android offline pack store of Naxam's Mapbox (OfflineStorageService): packs are kept in memory and a download completes at once, as no map engine or tile server can be had here.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Naxam.Controls.Forms;

namespace Naxam.Controls.Mapbox.Platform.Droid
{
    public class OfflineStorageService : IOfflineStorageService
    {
        readonly List<OfflinePack> packs = new List<OfflinePack>();

        public event EventHandler<OSSEventArgs> OfflinePackProgressChanged;
        /// <summary>
        /// DownloadMap marks a pack Complete while its progress counts stay at zero. No error or
        /// tile-limit event is ever raised here, whereas the library raises these events as a real
        /// download proceeds.
        /// </summary>
        public event EventHandler<OSSErrorEventArgs> OfflinePackGotError;
        public event EventHandler<OSSMaximumMapboxTilesReachedEventArgs> MaximumMapboxTilesReached;

        public Task<OfflinePack> DownloadMap(OfflinePackRegion region, Dictionary<string, string> packInfo)
        {
            var pack = new OfflinePack { Region = region, Info = packInfo, State = OfflinePackState.Complete, Progress = new OfflinePackProgress() };
            lock (packs)
                packs.Add(pack);
            return Task.FromResult(pack);
        }

        public Task<OfflinePack[]> GetPacks()
        {
            lock (packs)
                return Task.FromResult(packs.ToArray());
        }

        public Task<bool> RemovePack(OfflinePack pack)
        {
            lock (packs)
                return Task.FromResult(packs.Remove(pack));
        }

        public void RequestPackProgress(OfflinePack pack) => OfflinePackProgressChanged?.Invoke(this, new OSSEventArgs { OfflinePack = pack });

        public Task<bool> Resume(OfflinePack pack)
        {
            pack.State = OfflinePackState.Complete;
            RequestPackProgress(pack);
            return Task.FromResult(true);
        }

        public Task<bool> SuspendPack(OfflinePack pack)
        {
            pack.State = OfflinePackState.Inactive;
            return Task.FromResult(true);
        }
    }
}
