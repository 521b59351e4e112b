/*
 * Renders static map images and optionally saves them to files. Public overloads fill in a default
 * style URL, derived lazily from the Mapbox configuration, and forward to five abstract overloads
 * that each platform subclass implements to produce image bytes. Overloads taking a file name then
 * await those bytes and hand them to SaveSnapshotAsync, which writes them through the essentials
 * service under a per-file-name lock and evicts the matching FFImageLoading memory-cache entry.
 * One overload instead captures a live MapView through its Functions object.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.Threading.Tasks;
using FFImageLoading;
using FFImageLoading.Cache;
using Naxam.Controls.Forms;
using Naxam.Mapbox;
using Naxam.Mapbox.Layers;
using Naxam.Mapbox.Sources;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using Splat;

namespace DalleVik.Portable.Services
{
    public abstract class MapSnapshotServiceBase : IMapSnapshotService
    {
        /// <summary>
        /// Used only by SaveSnapshotAsync to write bytes to storage and obtain the full path.
        /// </summary>
        readonly IXamarinEssentialsService essentialsService; 

        MapStyle implicitMapStyle;

        public MapSnapshotServiceBase(IXamarinEssentialsService essentialsService)
        {
            this.essentialsService = essentialsService;
        }

        /// <summary>
        /// Built on first read from the app SKU and environment and then kept for the life of the
        /// instance, so later configuration changes are not picked up.
        /// </summary>
        protected MapStyle ImplicitMapStyle
        {
            get
            {
                if (implicitMapStyle == null)
                {
                    var mapboxConfig = new MapboxConfiguration(AppConfig.AppSku, AppConfig.Environment);
                    var styleId = mapboxConfig.MapboxBaseStyleId;

                    implicitMapStyle = new MapStyle(styleId, null, null, AppConfig.MapboxOwnerId);
                }

                return implicitMapStyle;
            }
        }

        /// <summary>
        /// Style URL substituted by every overload that takes no styleUrl argument.
        /// </summary>
        protected string ImplicityMapStyleUrl
        {
            get { return ImplicitMapStyle?.UrlString; }
        }

        /// <summary>
        /// A null map or a map without Functions gives a completed task with null bytes instead of
        /// an exception; otherwise it passes default(LatLngBounds) rather than a chosen region.
        /// </summary>
        public Task<byte[]> GenerateSnapshot(Naxam.Controls.Forms.MapView map)
        {
            if (map?.Functions == null)
            {
                return Task.FromResult<byte[]>(null);
            }

            return map.Functions.TakeSnapshotAsync(default(LatLngBounds));
        }

        /// <summary>
        /// The same fileName goes both to the abstract generator and to SaveSnapshotAsync.
        /// </summary>
        public async Task<string> GenerateSnapshot(ILatLon center, IEnumerable<ILatLon> positions, Color color, double zoom, int dipWidth, int dipHeight, string fileName)
        {
            var bytes = await GenerateSnapshot(ImplicityMapStyleUrl, center, positions, color, zoom, dipWidth, dipHeight, fileName);

            return await SaveSnapshotAsync(bytes, fileName);
        }

        public Task<byte[]> GenerateSnapshot(ILatLon center, double zoom, int dipWidth, int dipHeight)
        {
            return GenerateSnapshot(ImplicityMapStyleUrl, center, zoom, dipWidth, dipHeight);
        }

        /// <summary>
        /// Overloads without a styleUrl pass ImplicityMapStyleUrl, and each one taking a fileName
        /// awaits the bytes before saving, so a failed render never reaches the save step.
        /// </summary>
        public Task<byte[]> GenerateSnapshot(Bounds bounds, int dipWidth, int dipHeight)
        {
            return GenerateSnapshot(ImplicityMapStyleUrl, bounds, dipWidth, dipHeight);
        }

        public async Task<string> GenerateSnapshot(Bounds bounds, int dipWidth, int dipHeight, string fileName)
        {
            var bytes = await GenerateSnapshot(bounds, dipWidth, dipHeight);
            return await SaveSnapshotAsync(bytes, fileName);
        }

        public async Task<string> GenerateSnapshot(ILatLon center, double zoom, int dipWidth, int dipHeight, string fileName)
        {
            var bytes = await GenerateSnapshot(center, zoom, dipWidth, dipHeight);
            return await SaveSnapshotAsync(bytes, fileName);
        }

        public async Task<string> GenerateSnapshot(string styleUrl, Bounds bounds, int dipWidth, int dipHeight, string fileName)
        {
            var bytes = await GenerateSnapshot(styleUrl, bounds, dipWidth, dipHeight);
            return await SaveSnapshotAsync(bytes, fileName);
        }

        public async Task<string> GenerateSnapshot(string styleUrl, ILatLon center, double zoom, int dipWidth, int dipHeight, string fileName)
        {
            var bytes = await GenerateSnapshot(styleUrl, center, zoom, dipWidth, dipHeight);
            return await SaveSnapshotAsync(bytes, fileName);
        }

        public Task<byte[]> GenerateSnapshot(Bounds bounds, int dipWidth, int dipHeight, Source[] sources, Layer[] layers)
        {
            return GenerateSnapshot(ImplicityMapStyleUrl, bounds, dipWidth, dipHeight, sources, layers);
        }

        public Task<byte[]> GenerateSnapshot(ILatLon center, double zoom, int dipWidth, int dipHeight, Source[] sources, Layer[] layers)
        {
            return GenerateSnapshot(ImplicityMapStyleUrl, center, zoom, dipWidth, dipHeight, sources, layers);
        }

        public async Task<string> GenerateSnapshot(Bounds bounds, int dipWidth, int dipHeight, string fileName, Source[] sources, Layer[] layers)
        {
            byte[] bytes = await GenerateSnapshot(ImplicityMapStyleUrl, bounds, dipWidth, dipHeight, sources, layers);
            return await SaveSnapshotAsync(bytes, fileName);
        }

        public async Task<string> GenerateSnapshot(ILatLon center, double zoom, int dipWidth, int dipHeight, string fileName, Source[] sources, Layer[] layers)
        {
            byte[] bytes = await GenerateSnapshot(ImplicityMapStyleUrl, center, zoom, dipWidth, dipHeight, sources, layers);
            return await SaveSnapshotAsync(bytes, fileName);
        }

        public async Task<string> GenerateSnapshot(string styleUrl, Bounds bounds, int dipWidth, int dipHeight, string fileName, Source[] sources, Layer[] layers)
        {
            byte[] bytes = await GenerateSnapshot(styleUrl, bounds, dipWidth, dipHeight, sources, layers);
            return await SaveSnapshotAsync(bytes, fileName);
        }

        public async Task<string> GenerateSnapshot(string styleUrl, ILatLon center, double zoom, int dipWidth, int dipHeight, string fileName, Source[] sources, Layer[] layers)
        {
            byte[] bytes = await GenerateSnapshot(styleUrl, center, zoom, dipWidth, dipHeight, sources, layers);
            return await SaveSnapshotAsync(bytes, fileName);
        }

        /// <summary>
        /// Every public overload in this class, except the MapView one, ends in one of these five
        /// abstract methods, so subclasses define the actual rendering.
        /// </summary>
        public abstract Task<byte[]> GenerateSnapshot(string styleUrl, Bounds bounds, int dipWidth, int dipHeight);

        public abstract Task<byte[]> GenerateSnapshot(string styleUrl, ILatLon center, double zoom, int dipWidth, int dipHeight);

        public abstract Task<byte[]> GenerateSnapshot(string styleUrl, Bounds bounds, int dipWidth, int dipHeight, Source[] sources, Layer[] layers);

        public abstract Task<byte[]> GenerateSnapshot(string styleUrl, ILatLon center, double zoom, int dipWidth, int dipHeight, Source[] sources, Layer[] layers);

        public abstract Task<byte[]> GenerateSnapshot(string styleUrl, ILatLon center, IEnumerable<ILatLon> positions, Color color, double zoom, int dipWidth, int dipHeight, string fileName);

        /// <summary>
        /// One SafeMutex per file name, added on first use and never removed, so the dictionary
        /// grows with each distinct name saved; GetOrAdd keeps a single stored mutex per key even
        /// when two callers race.
        /// </summary>
        private ConcurrentDictionary<string, SafeMutex> fileSaveSemaphore = new ConcurrentDictionary<string, SafeMutex>();

        /// <summary>
        /// Serializes writes to the same file name while saves to different names run in parallel,
        /// and returns the full path reported by the essentials service.
        /// </summary>
        protected async Task<string> SaveSnapshotAsync(byte[] snapshotBytes, string fileName)
        {
            var semaphore = fileSaveSemaphore.GetOrAdd(fileName, key => new SafeMutex());

            var isLocked = false;

            try
            {
                // isLocked records the result of WaitAsync, and the finally block releases only
                // when it is true, so an exception or a failed wait never releases a mutex this
                // call does not hold.
                isLocked = await semaphore.WaitAsync();
                var fullFilePath = await essentialsService.SaveDataAsync(snapshotBytes, fileName);

                // Evicts the memory-cache entry for this path so an image shown from the same file
                // reloads the new bytes instead of a stale copy.
                await FFImageLoading.ImageService.Instance.InvalidateCacheEntryAsync(fullFilePath, CacheType.Memory, false);

                return fullFilePath;
            }
            finally
            {
                if (isLocked)
                {
                    semaphore.Release();
                }
            }
        }
    }
}
