/*
 * Builds and refreshes the app's OfflineMap records from offline packs. ToOfflineMap reads the id
 * and the optional snapshot file name from the pack's info dictionary, then calls UpdateOfflineMap
 * to copy the name, tile count, size, progress and status. UpdateOfflineMap can also be called
 * again on an existing map to refresh it from a pack. ToMapRegion turns the pack region's corners
 * into Bounds.
 */
using System.IO;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Naxam.Controls.Forms;

namespace DalleVik.Portable.Extensions
{
    /// <summary>
    /// The OfflineMap view of a Mapbox offline pack; the pack's info holds its id, name and snapshot file name.
    /// </summary>
    public static class OfflinePackExtensions
    {
        public static OfflineMap ToOfflineMap(this OfflinePack pack, IXamarinEssentialsService essentialsService)
        {
            // TryGetValue leaves snapshot null when the key is absent, so such a pack gets a null
            // SnapshotPath. The id is read by the indexer, so it must be present.
            pack.Info.TryGetValue(OfflineMapService.SnapshotProperty, out var snapshot);
            var map = new OfflineMap
            {
                Id = pack.Info[OfflineMapService.IdProperty],
                SnapshotPath = string.IsNullOrEmpty(snapshot) ? null : Path.Combine(essentialsService.AppDataDirectory, snapshot)
            };
            map.UpdateOfflineMap(pack);
            return map;
        }

        public static void UpdateOfflineMap(this OfflineMap map, OfflinePack pack)
        {
            pack.Info.TryGetValue(OfflineMapService.NameProperty, out var name);
            map.Name = name;
            var progress = pack.Progress;
            map.Tiles = (long)(progress?.CountOfTilesCompleted ?? 0);
            // Converts bytes to mebibytes with at most one decimal: 5,242,880 bytes gives "5 MB"
            // and 1,572,864 gives "1.5 MB".
            map.FileSize = $"{(progress?.CountOfBytesCompleted ?? 0) / 1048576.0:0.#} MB";
            // A missing progress or a zero expected count gives 0 instead of dividing by zero.
            map.DownloadProgress = progress == null || progress.CountOfResourcesExpected == 0 ? 0 : (double)progress.CountOfResourcesCompleted / progress.CountOfResourcesExpected;
            // Complete and Inactive packs both count as available for download; every other state
            // shows as downloading.
            map.Status = pack.State == OfflinePackState.Complete || pack.State == OfflinePackState.Inactive ? OfflineMapDownloadStatus.AvailableForDownload : OfflineMapDownloadStatus.Downloading;
        }

        public static Bounds ToMapRegion(this OfflinePack pack)
        {
            var bounds = pack.Region.Bounds;
            return new Bounds(new GeoCoordinate(bounds.SouthWest.Lat, bounds.SouthWest.Long), new GeoCoordinate(bounds.NorthEast.Lat, bounds.NorthEast.Long));
        }
    }
}
