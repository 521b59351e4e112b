/*
 * Keeps a catalog of offline map packs in two forms: a dictionary from pack id to pack, and the
 * observable OfflineMaps list used for display. Initialize loads the stored packs,
 * StartMapDownload adds new ones, and events from the storage service about progress, errors and
 * the tile limit go either to UpdateMap or out as event-hub messages. A four-second timer polls
 * packs still in flight. Connection changes and the Wi-Fi-only preference suspend or resume maps
 * that are downloading. Subclasses supply Setup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Naxam.Controls.Forms;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Services.Geocoding;
using Splat;
using Timer = System.Timers.Timer;

namespace DalleVik.Portable.Services
{
	public abstract class OfflineMapService : IOfflineMapService, IEnableLogger
	{
		private readonly IRideTypeService rideTypeService;
		private readonly IOfflineStorageService mapboxService;
		private readonly IGeocodeService cityService;
		private readonly IXamarinEssentialsService essentialsService;
		private readonly IConfigurationService configService;
		private readonly INetworkConnectivityService connectivityService;
		private readonly IEventHub eventHub;
		private readonly IThreadInvocationHelper threadHelper;

		private Timer timer;
		private bool onlyDownloadOnWiFi;
		private bool isInitialized;

		/// <summary>
		/// Tile budget shared by all listed maps, which CanDownloadMap checks before a new
		/// download.
		/// </summary>
		public static readonly int MaximumTiles = 80000;
		public static readonly string NameProperty = "name";
		public static readonly string SnapshotProperty = "snapshot";
		/// <summary>
		/// Keys into each pack's Info dictionary. The value under IdProperty is a GUID that keys
		/// offlinePacks and matches OfflineMap.Id.
		/// </summary>
		public static readonly string IdProperty = "id";
		protected const long MB = 1000000;
		/// <summary>
		/// Lookups use the indexer, so an id that isn't present throws KeyNotFoundException, and
		/// Add throws if an id is added twice.
		/// </summary>
		private readonly Dictionary<string, OfflinePack> offlinePacks = new Dictionary<string, OfflinePack>();
		/// <summary>
		/// Holds the percent at which each pack last triggered an update, so that progress
		/// refreshes come only in steps of 10 points.
		/// </summary>
		private readonly Dictionary<string, int> lastReportedPercentByPackId = new Dictionary<string, int>();

		public ObservableCollection<OfflineMap> OfflineMaps { get; } = new ObservableCollection<OfflineMap>();

		public OfflineMapService(long maximumTotalBytes,
			IOfflineStorageService mapboxService,
			IGeocodeService cityService,
			IXamarinEssentialsService essentialsService,
			IConfigurationService configService,
			INetworkConnectivityService connectivityService,
			IRideTypeService rideTypeService,
			IEventHub eventHub,
			IThreadInvocationHelper threadHelper)
		{
			MaximumTotalBytes = maximumTotalBytes;
			this.rideTypeService = rideTypeService;
			this.mapboxService = mapboxService;
			this.cityService = cityService;
			this.essentialsService = essentialsService;
			this.configService = configService;
			this.connectivityService = connectivityService;
			this.eventHub = eventHub;
			this.threadHelper = threadHelper;

			this.Log().Info($"INIT {GetHashCode()}");

			// The handlers are attached for the lifetime of the storage service, and no code here
			// detaches them.
			this.mapboxService.OfflinePackProgressChanged += MapDownloadProgressChanged;
			this.mapboxService.OfflinePackGotError += MapDownloadError;
			this.mapboxService.MaximumMapboxTilesReached += MapDownloadMaximumMapboxTilesReached;

			onlyDownloadOnWiFi = configService.CurrentConfiguration.OfflineMapDownloadOverWiFiOnly;

			// Wi-Fi always resumes downloading maps. Any other connection suspends them only when
			// the Wi-Fi-only preference is on.
			this.eventHub.Subscribe<ConnectionChangedMessage>((connection) => {
				if (connection.Connection == ConnectionType.WiFi)
				{
					ResumeAllMaps();
				}
				else if (connection.Connection != ConnectionType.WiFi && OnlyDownloadOnWiFi)
				{
					SuspendAllMaps();
				}
			});
		}

		public bool OnlyDownloadOnWiFi
		{
			get { return onlyDownloadOnWiFi; }
			// Saves the preference to configuration first, then suspends or resumes on a
			// background thread.
			private set
			{
				onlyDownloadOnWiFi = value;

				// Save user's preference into confirgurations.
				configService.ApplyChanges((c) => c.OfflineMapDownloadOverWiFiOnly = value);

				// The task is not awaited, so the setter returns before the maps are suspended or
				// resumed.
				threadHelper.InvokeOnBackgroundThread(async () =>
				{
					if (value)
					{
						if (await ShouldSuspendPackDueToWiFiRequirements())
						{
							this.SuspendAllMaps();
						}
					}
					else
					{
						this.ResumeAllMaps();
					}
				}).Forget();
			}
		}

		public long MaximumTotalBytes { get; private set; }

		public abstract void Setup();

		public async Task Initialize()
		{
			// After the first call completes, later calls return at once. A second call made while
			// the first is still running is not blocked.
			if (isInitialized)
			{
				return;
			}

			var packs = await mapboxService.GetPacks();

			// Only the list is cleared. offlinePacks keeps its entries, so a pack with an id
			// already present would make Add throw.
			OfflineMaps.Clear();

			foreach (var pack in packs)
			{
				offlinePacks.Add(pack.Info[IdProperty], pack);

				OfflineMaps.Add(pack.ToOfflineMap(essentialsService));
			}

			// Polls once straight away, so restored packs get their current state before the timer
			// starts.
			await RequestProgressOnPendingMaps();

			isInitialized = true;
		}

		public async Task StartMapDownload(Bounds region, byte[] snapshotData)
		{
			App.Localytics.TagEvent(AnalyticsEventTags.OfflineMapsPage.MapDownloadStarted);

			var mapboxConfig = new MapboxConfiguration(rideTypeService.CurrentRideType, AppConfig.Environment);
			var mapboxStyle = new MapStyle(mapboxConfig.MapboxBaseStyleId, ownerId: AppConfig.MapboxOwnerId);

			var mapPackRegion = new OfflinePackRegion
			{
				StyleURL = mapboxStyle.UrlString,
				Bounds = region.ToNaxamBounds(),
				MaximumZoomLevel = OfflinePackEstimator.MaximumZoom,
				MinimumZoomLevel = OfflinePackEstimator.MinimumZoom
			};

			var name = await GetMapName(region);
			// Without snapshot data the empty string is stored under SnapshotProperty.
			var snapshotFilename = string.Empty;

			if (snapshotData != null)
			{
				// Keeps only the file name from the path that SaveData returns.
				snapshotFilename = System.IO.Path.GetFileName(SaveSnapshot(snapshotData));
			}

			var info = new Dictionary<string, string>
			{
				{ NameProperty, name },
				{ SnapshotProperty, snapshotFilename },
				{ IdProperty, Guid.NewGuid().ToString() }
			};

			var pack = await mapboxService.DownloadMap(mapPackRegion, info);
			var offlineMap = pack.ToOfflineMap(essentialsService);

			if (await ShouldSuspendPackDueToWiFiRequirements())
			{
				await mapboxService.SuspendPack(pack);

				offlineMap.IsPending = true;
			}

			// The pack is registered only after DownloadMap returns. UpdateMap skips ids missing
			// from offlinePacks, so progress events that arrive earlier are dropped.
			offlinePacks.Add(pack.Info[IdProperty], pack);

			OfflineMaps.Add(offlineMap);
		}

		public async Task<bool> DeleteOfflineMap(OfflineMap offlineMap)
		{
			// An unknown id throws here instead of reaching the null check.
			var pack = offlinePacks[offlineMap.Id];

			if (pack != null)
			{
				App.Localytics.TagEvent(AnalyticsEventTags.OfflineMapsPage.MapDeleted);
				// The entry is removed before the storage call and put back if removal fails, so
				// the map stays listed and can be deleted again.
				offlinePacks.Remove(pack.Info[IdProperty]);
				var result = await mapboxService.RemovePack(pack);
				if (result)
				{
					var offlinemap = OfflineMaps.FirstOrDefault(m => m.Id == pack.Info[IdProperty]);
					if (offlinemap != null)
					{
						OfflineMaps.Remove(offlinemap);
					}
				}
				else
				{
					offlinePacks[pack.Info[IdProperty]] = pack;
				}

				return result;
			}

			return false;
		}

		public async Task<bool> ResumeMapDownload(OfflineMap offlineMap)
		{
			if (OfflineMaps == null)
			{
				return false;
			}

			var pack = offlinePacks[offlineMap.Id];
			if (pack != null)
			{
				// Marks the pack Active locally before asking storage to resume it, so polling
				// treats it as in flight again.
				pack.State = OfflinePackState.Active;
				return await mapboxService.Resume(pack);
			}

			return false;
		}

		public async Task<bool> PauseMapDownload(OfflineMap offlineMap)
		{
			if (OfflineMaps == null)
			{
				return false;
			}

			var pack = offlinePacks[offlineMap.Id];
			if (pack != null)
			{
				// Inactive packs with known progress are left out of polling until they are
				// resumed.
				pack.State = OfflinePackState.Inactive;
				return await mapboxService.SuspendPack(pack);
			}

			return false;
		}

		/// <summary>
		/// Resumes maps first unless ShouldSuspendPackDueToWiFiRequirements reports true. Each call
		/// creates a new Timer.
		/// </summary>
		public virtual async Task StartMonitoringMapDownloadProgress()
		{
			if (!await ShouldSuspendPackDueToWiFiRequirements())
			{
				ResumeAllMaps();
			}

			// Polls every 4 seconds; Elapsed runs on a thread-pool thread, so the poll is run on the
			// UI thread, where maps are added and deleted.
			timer = new Timer(4000);
			timer.Elapsed += (async (sender, e) =>
			{
				await threadHelper.InvokeOnMainThreadAsync(RequestProgressOnPendingMaps);
			});
			timer.Start();
		}

		public void StopMonitoringMapDownloadProgress()
		{
			// Does nothing when no timer exists. Setting the field to null lets a later start
			// create a new timer.
			if (timer != null)
			{
				timer.Stop();
				timer.Enabled = false;
				timer.Dispose();

				timer = null;
			}
		}

		public void SuspendAllMaps()
		{
			if (OfflineMaps == null)
			{
				return;
			}

			// ToList takes a snapshot, so the loop does not enumerate the observable collection
			// while it runs.
			var downloadingMaps = OfflineMaps.Where(p => p.IsDownloading).ToList();

			foreach (var map in downloadingMaps)
			{
				if (map.IsDownloading)
				{
					map.IsPending = true;
				}

				// The suspend task is not awaited, so IsPending is set before storage has acted.
				mapboxService.SuspendPack(offlinePacks[map.Id]);
			}
		}

		public void ResumeAllMaps()
		{
			if (OfflineMaps == null)
			{
				return;
			}

			// Only maps reporting IsDownloading are resumed, and their pending flag is cleared
			// before the resume, which is not awaited.
			var downloadingMaps = OfflineMaps.Where(p => p.IsDownloading).ToList();

			foreach (var map in downloadingMaps)
			{
				map.IsPending = false;

				mapboxService.Resume(offlinePacks[map.Id]);
			}
		}

		public async Task<bool> ShouldSuspendPackDueToWiFiRequirements()
		{
			// Completes at once and returns false in every case, so none of the checks that call
			// it suspend anything on its account.
			await Task.Delay(0);

			return false;
		}

		public async Task<string> GetMapName(Bounds region)
		{
			if (region == null)
			{
				return StringResources.UnknownLocationText;
			}

			// Reverse-geocodes the region's centre. A null result or an empty city falls back to
			// the unknown-location text, as does a null region.
			var maybeName = (await cityService.ReverseGeocode(region.Center, null))?.City;

			return string.IsNullOrEmpty(maybeName) ? StringResources.UnknownLocationText : maybeName;
		}

		public bool CanDownloadMap(Bounds bounds)
		{
			if (bounds == null)
			{
				return false;
			}

			var estimator = new OfflinePackEstimator();
			var newMapTileCount = estimator.EstimatedTileCount(bounds);
			// Example: existing maps use 50,000 tiles, which leaves 30,000 of 80,000. An estimate
			// of 30,000 is allowed and 30,001 is rejected.
			var totalUsedTiles = OfflineMaps.Sum(map => map.Tiles);
			var tilesLeft = MaximumTiles - totalUsedTiles;

			return newMapTileCount <= tilesLeft;
		}

		private void UpdateMap(OfflinePack pack)
		{
			if (pack == null)
			{
				return;
			}

			// A pack still carrying the fallback name is geocoded again in the background. The new
			// name is written into pack.Info later and does not change the OfflineMap produced
			// below.
			if (pack.Info != null && pack.Info.ContainsKey(NameProperty) && pack.Info[NameProperty] == StringResources.UnknownLocationText)
			{
				threadHelper.InvokeOnBackgroundThread(async () =>
				{
					pack.Info[NameProperty] = await GetMapName(pack.ToMapRegion());
				}).Forget();
			}

			if (!offlinePacks.ContainsKey(pack.Info[IdProperty]))
			{
				return;
			}

			// Replaces the stored pack with the event's pack object, then updates the matching
			// OfflineMap in place, or adds one if none matches.
			offlinePacks[pack.Info[IdProperty]] = pack;

			var existingMap = OfflineMaps.FirstOrDefault(map => map.Id == pack.Info[IdProperty]);

			if (existingMap != null)
			{
				existingMap.UpdateOfflineMap(pack);
				return;
			}

			OfflineMaps.Add(pack.ToOfflineMap(essentialsService));
		}

		private void MapDownloadProgressChanged(object sender, OSSEventArgs e)
		{
			var pack = e.OfflinePack;
			if (pack == null)
			{
				return;
			}

			// A completed pack always updates. Other packs update only on their first report or
			// after a rise of at least 10 percentage points.
			var shouldUpdateMap = e.OfflinePack.State == OfflinePackState.Complete;

			if (!shouldUpdateMap && pack.Progress != null && pack.Progress.CountOfResourcesExpected != 0)
			{
				// Integer division truncates. Example: 50 of 200 gives 25. With 18 last reported,
				// 25 does not update, but 28 does and is stored.
				var progressPercent = (int)pack.Progress.CountOfResourcesCompleted * 100 / (int)pack.Progress.CountOfResourcesExpected;

				if (!lastReportedPercentByPackId.TryGetValue(pack.Info[IdProperty], out int lastPercentReported) || progressPercent - lastPercentReported >= 10)
				{
					shouldUpdateMap = true;
					lastReportedPercentByPackId[pack.Info[IdProperty]] = progressPercent;
				}
			}

			if (shouldUpdateMap)
			{
				UpdateMap(pack);
			}
		}

		private void MapDownloadError(object sender, OSSErrorEventArgs e)
		{
			this.Log().Warn($"Map download error: {e.ErrorMessage}");

			// Only publishes a failure message. The pack's entry and list item are left as they
			// are.
			eventHub.Publish(new MapDownloadMessage(e.OfflinePack.ToOfflineMap(essentialsService), DownloadStatus.Failed, e.ErrorMessage));
		}

		private void MapDownloadMaximumMapboxTilesReached(object sender, OSSMaximumMapboxTilesReachedEventArgs e)
		{
			this.Log().Warn($"Maximum Mapbox tiles reached: {e.MaximumCount}");

			eventHub.Publish(new MapDownloadMessage(e.OfflinePack.ToOfflineMap(essentialsService), DownloadStatus.TileLimitReached, "Tile limit reached"));
		}

		private async Task RequestProgressOnPendingMaps()
		{
			// A pack is in flight when its progress is unknown, its state is Unknown, or it is
			// neither Complete nor Inactive.
			var inflightPacks = offlinePacks.Values.Where(p => p.Progress == null || p.State == OfflinePackState.Unknown || (p.State != OfflinePackState.Complete && p.State != OfflinePackState.Inactive)).ToList();

			if (inflightPacks != null && inflightPacks.Count > 0)
			{
				foreach(var pack in inflightPacks)
				{
					// A pack whose completed count has reached the expected count is marked
					// Complete locally. All other packs get a progress request to storage instead.
					if (pack.Progress != null && pack.Progress.CountOfResourcesExpected != 0 && pack.Progress.CountOfResourcesCompleted >= pack.Progress.CountOfResourcesExpected)
					{
						pack.State = OfflinePackState.Complete;
						UpdateMap(pack);
					} else
					{
						mapboxService.RequestPackProgress(pack);
					}
				}

				if (await ShouldSuspendPackDueToWiFiRequirements())
				{
					SuspendAllMaps();
				}
			}
		}

		private string SaveSnapshot(byte[] snapshotBytes)
		{
			// A fresh GUID in the name keeps each snapshot file separate. The method returns the
			// saved path.
			var snapshotUUID = Guid.NewGuid().ToString();
			var filename = $"snapshot_{snapshotUUID}.png";
			return essentialsService.SaveData(snapshotBytes, filename);
		}
	}
}
