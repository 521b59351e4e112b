/*
 * Keeps a tile-based cache of riding condition reports on top of TiledModelServiceBase and decides
 * when to prompt the rider to submit one. The overrides give the base class its cache reads and
 * writes through conditionsRepository, its downloads for one or many tiles through
 * conditionsServiceClient, and an age filter driven by ReportLifespanInHours. ReportCondition
 * uploads a report, adds it to the cached tile at its location, and starts a one-minute countdown
 * that rejects further reports. A LocationUpdateMessage subscription adds up distance while
 * recording or tracking, then arms a stationary timer whose firing raises
 * ShowRidingConditionsPopupEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Conditions;
using DalleVik.Portable.Services.GroupRide;
using DalleVik.Portable.Services.TiledModels;
using DalleVik.Portable.Storage;
using Splat;
using Timer = System.Timers.Timer;

namespace DalleVik.Portable
{
	public class RidingConditionsService : TiledModelServiceBase<RidingConditionReport>, IRidingConditionsService, IEnableLogger
	{
		private const double DefaultStationaryTimeInMinutes = 15;
		private const double DefaultTimeBetweenQueriesInMinutes = 5;
		private const double DefaultStationaryDistanceInFeet = 500;
		private const double DefaultIntervalForPromptInMiles = 10;
		private const double DefaultReportLifespanInHours = 48;
		private const double DefaultMinimumVisibleZoom = 5.5;
		private const int DefaultTiledZoom = 8;
		private const double MaxBufferRadiusInMeters = 60000;
		/// <summary>
		/// Used as the cancellation timeout for uploading a report in ReportCondition.
		/// </summary>
		private static readonly TimeSpan ReportTimeout = TimeSpan.FromSeconds(10);
		
		// used while testing the feature
		private static readonly bool TestMode = false;

		/// <summary>
		/// Set on the field instead of through ReportLifespanInHours, whose setter publishes on
		/// eventHub, which is still null while field initializers run.
		/// </summary>
		private double reportLifespanInHours = TestMode ? 96 : DefaultReportLifespanInHours;
		/// <summary>
		/// Static, so every instance counts down the same 60 seconds between submissions.
		/// </summary>
		private static TimeSpan maxReportSubmissionFrequency = TimeSpan.FromMinutes(1);

		private readonly IRidingConditionsServiceClient conditionsServiceClient;
		private readonly IConfigurationService configService;
		private readonly IGroupRideService trackerService;
		private readonly ISingletonRepository<User> userRepository;
		private readonly IRidingConditionsRepository conditionsRepository;
		private readonly IRideRecordingService rideRecordingService;
		private readonly ILocationService locationService;
		private readonly IEventHub eventHub;
		private readonly IFeatureService featureService;
		private readonly IThreadInvocationHelper threadHelper;

		/// <summary>
		/// Meters travelled since the last prompt or reset; compared with
		/// DistanceIntervalForPromptInMeters.
		/// </summary>
		private double distanceSinceLastPrompt;
		/// <summary>
		/// Null until the first location that passes the prompt conditions, and again after any
		/// location that fails them.
		/// </summary>
		private GeoCoordinate? previousPosition;
		/// <summary>
		/// Null when no stationary countdown is armed; TriggerConditionPrompt sets it back to null
		/// after firing.
		/// </summary>
		private TimerState stationaryTimer;
		public event EventHandler ShowRidingConditionsPopupEvent;

		/// <summary>
		/// How much stop time elapses before accidentally stopped riders are prompted to submit a condition.
		/// </summary>
		public double StationaryTimeInMinutes { get; set; } = TestMode ? 0.5d : DefaultStationaryTimeInMinutes;

		/// <summary>
		/// Stationary means we have not moved more than this distance [in meters] in a non-trivial amount of time
		/// </summary>
		public double StationaryDistanceInMeters { get; set; } = TestMode ? 2 : Distance.InFeet(DefaultStationaryDistanceInFeet).Meters;

		/// <summary>
		/// How much distance elapses before new users are prompted to submit a condition [in meters]
		/// </summary>
		public double DistanceIntervalForPromptInMeters { get; set; } = TestMode ? 3 : Distance.InStatuteMiles(DefaultIntervalForPromptInMiles).Meters;

		public double ReportLifespanInHours
		{
			get => reportLifespanInHours;
			// Publishes a lifetime-changed message on every assignment, even when the value is the
			// same.
			set
			{
				reportLifespanInHours = value;
				eventHub.Publish(new VisibleConditionLifetimeChangedMessage());
			}
		}

		public double MinimumVisibleZoom { get; set; } = DefaultMinimumVisibleZoom;
		public bool AutoPrompt { get; set; } = true;
		private Timer lastSubmissionTimer;
		/// <summary>
		/// Zero means a new report may be submitted; otherwise it holds the seconds left in the
		/// countdown.
		/// </summary>
		private int timeInSecondsBeforeCanSubmitNextReport;

		public bool CanReportCondition => locationService.HasValidCurrentLocation();

		public RidingConditionsService(
			IRidingConditionsServiceClient conditionsServiceClient,
			IConfigurationService configService,
			IGroupRideService trackerService,
			ISingletonRepository<User> userRepository,
			IRidingConditionsRepository conditionsRepository,
			IRideRecordingService rideRecordingService,
			ILocationService locationService,
			IEventHub eventHub,
			IFeatureService featureService,
			IThreadInvocationHelper threadHelper)
		{
			this.conditionsServiceClient = conditionsServiceClient;
			this.configService = configService;
			this.trackerService = trackerService;
			this.userRepository = userRepository;
			this.conditionsRepository = conditionsRepository;
			this.rideRecordingService = rideRecordingService;
			this.locationService = locationService;
			this.eventHub = eventHub;
			this.featureService = featureService;
			this.threadHelper = threadHelper;

			// The constructor does not wait for this, so AutoPrompt stays true until the cached
			// user loads; a null user keeps that default.
			threadHelper.InvokeOnBackgroundThread(async () =>
			{
				// Get cached user, prompt enabled based on cached user value
				var user = await userRepository.Get().ConfigureAwait(true);
				if (user != null)
					AutoPrompt = !user.HasDisabledAutoRidingConditionsPrompt;
			}).Forget();

			// The subscription is made once here and stays for the life of the service.
			ListenForAutoPromptConditions();
		}

		public async Task<IEnumerable<RidingConditionReport>> GetConditions(Bounds box)
		{
			return await GetModels(box);
		}

		public async Task ReportCondition(RidingConditionReport report)
		{
			// While the countdown runs, the report is rejected with the seconds still left.
			if (timeInSecondsBeforeCanSubmitNextReport != 0)
			{
				throw new ActionTooFrequentException(timeInSecondsBeforeCanSubmitNextReport);
			}
			// The upload comes first, so if it fails or exceeds the 10-second timeout the
			// exception leaves the method and nothing is cached and no countdown starts.
			await conditionsServiceClient.ReportCondition(new RidingConditionReportCollectionDto(report), new System.Threading.CancellationTokenSource(ReportTimeout));

			// cache model
			var updatedTile = new Tile((Position) report.GeoCoordinate, DefaultTiledZoom);
			var tile = await GetCachedModelsForTile(updatedTile);
			if (tile == null)
			{
				// A tile not yet cached is created with an empty list and a LastQuery at the
				// earliest DateTime.
				tile = new TiledModels<RidingConditionReport>
				{
					Models = new List<RidingConditionReport>(),
					LastQuery = DateTime.MinValue.ToUniversalTime(),
					Tile = updatedTile
				};
			}

			if (tile.Models == null)
				tile.Models = new List<RidingConditionReport>();

			// Contains relies on the report's equality, so a duplicate is not added and the
			// repository is not written again.
			if (!tile.Models.Contains(report))
			{
				tile.Models.Add(report);
				await UpdateRepository(tile);
			}
			// Published even when the report was already cached.
			eventHub.Publish<ConditionReportSubmittedMessage>(null);

			// Starts at 60 seconds; the timer removes one each second on a thread-pool thread and
			// disposes itself when the count reaches 0, after which ReportCondition accepts a new
			// report.
			timeInSecondsBeforeCanSubmitNextReport = (int)maxReportSubmissionFrequency.TotalSeconds;
			lastSubmissionTimer = new Timer(1000);
			lastSubmissionTimer.Elapsed += (sender, e) => {
				timeInSecondsBeforeCanSubmitNextReport--;
				if (timeInSecondsBeforeCanSubmitNextReport <= 0)
				{
					lastSubmissionTimer.Dispose();
				}
			};
			lastSubmissionTimer.Start();
		}

		/// <summary>
		/// Invalidates the tile holding the reported item only after the server accepts the abuse
		/// report; a failed request skips both the message and the invalidation.
		/// </summary>
		public async Task ReportAbuse(RidingConditionReport report)
		{
			await conditionsServiceClient.ReportAbuse(new RidingConditionReportCollectionDto(report));
			eventHub.Publish<ConditionReportSubmittedMessage>(null);
			InvalidateTileWithReport(report);
		}

		public Task SetSelectedTimeWindow(double hrs)
		{
			// The chosen window is saved to configuration only when the feature flag allows it,
			// but the in-memory lifespan, and its message, always change.
			if (featureService.ShouldPersistConditionsReportLifespan())
			{
				configService.ApplyChanges(c => c.SelectedSnowTimeWindow = hrs);
			}
			ReportLifespanInHours = hrs;
			return Task.CompletedTask;
		}

		/// <summary>
		/// Gives the base class a floor of seven days before the current synced time.
		/// </summary>
		protected override DateTime MinimumDateTimeValue()
		{
			var date = SyncTime.UtcNow;
			date = date.AddDays(-7);
			return date.ToUniversalTime();
		}

		protected override int GetTiledZoom() => DefaultTiledZoom;

		/// <summary>
		/// Upserts the record keyed by tile, stamping LastModifiedDate with the time captured
		/// before the call.
		/// </summary>
		protected override async Task UpdateRepository(TiledModels<RidingConditionReport> tiledModels)
		{
			var now = SyncTime.UtcNow;
			await conditionsRepository.Upsert(c =>
			{
				c.Tile = tiledModels.Tile;
				c.Models = tiledModels.Models;
				c.LastModifiedDate = now;
				c.LastQuery = tiledModels.LastQuery;
			}, tiledModels.Tile);
		}

		/// <summary>
		/// Returns null when the tile is not cached; otherwise it stores the requested tile on the
		/// result before returning it.
		/// </summary>
		protected override async Task<TiledModels<RidingConditionReport>> GetCachedModelsForTile(Tile tile)
		{
			var conditions = await conditionsRepository.Get(tile);
			if (conditions != null) conditions.Tile = tile;
			return conditions;
		}

		/// <summary>
		/// Any exception or a null response gives an empty list, so the caller cannot tell a failed
		/// download from a tile with no reports.
		/// </summary>
		protected override async Task<IEnumerable<RidingConditionReport>> DownloadModelsForTile(Tile tile, DateTime modifiedAfter)
		{
			var reports = new List<RidingConditionReport>();
			IEnumerable<RidingConditionReportCollectionDto> dtos;
			try
			{
				dtos = await conditionsServiceClient.GetConditions(tile.Region, modifiedAfter);
			}
			catch (Exception)
			{
				return reports;
			}

			if (dtos == null)
				return reports;

			// convert DTO's to Report objects
			reports = dtos.ToList().Select(s => s.ConvertToConditionReport()).ToList();

			return reports;
		}

		/// <summary>
		/// Sends one request for all tiles, each with its own LastQuery as its modified-after time;
		/// the returned reports are not grouped by tile.
		/// </summary>
		protected override async Task<IEnumerable<RidingConditionReport>> DownloadModelsForTiles(IEnumerable<TiledModels<RidingConditionReport>> tiles)
		{
			var reports = new List<RidingConditionReport>();

			// Null or empty input returns an empty list without any request.
			if (tiles == null || !tiles.Any())
				return reports;

			IEnumerable<RidingConditionReportCollectionDto> dtos;
			try
			{
				dtos = await conditionsServiceClient.GetConditions(tiles.Select(t => new Tuple<Bounds, DateTime>(t.Tile.Region, t.LastQuery)));
			}
			catch (Exception)
			{
				return reports;
			}

			if (dtos == null)
				return reports;

			// convert DTO's to Report objects
			reports = dtos.ToList().Select(s => s.ConvertToConditionReport()).ToList();

			return reports;
		}

		/// <summary>
		/// True when the report is strictly newer than now minus the lifespan; with the default 48
		/// hours, a report 47 hours old passes and one 49 hours old does not.
		/// </summary>
		protected override bool ReportedAfter(RidingConditionReport tiledModel)
		{
			var beginningOfTimeWindow = SyncTime.UtcNow;
			beginningOfTimeWindow = beginningOfTimeWindow.AddHours(-ReportLifespanInHours);
			var beginningOfTimeWindowUTC = beginningOfTimeWindow.ToUniversalTime();

			return tiledModel.ReportedTimeUTC > beginningOfTimeWindowUTC;
		}

		private void InvalidateTileWithReport(RidingConditionReport report)
		{
			var tile = new Tile((Position) report.GeoCoordinate, DefaultTiledZoom);
			// Adds the report's tile, at the fixed zoom, to the base class's InvalidatedTiles set.
			InvalidatedTiles.Add(tile);
		}

		private void ListenForAutoPromptConditions()
		{
			eventHub.Subscribe<LocationUpdateMessage>(message => 
			{
				try {
					var location = message.GeoCoordinate;
					// Prompting needs a subscriber, AutoPrompt, a location, and either an active
					// unpaused recording or an enabled tracker; otherwise distance and position
					// are reset.
					if (ShowRidingConditionsPopupEvent != null && AutoPrompt
						&& location.HasValue
						&& (rideRecordingService.IsRecording && !rideRecordingService.IsPaused || trackerService.Enabled))
					{
						// The first qualifying location only seeds previousPosition, because there
						// is nothing yet to measure from.
						if (!previousPosition.HasValue)
						{
							previousPosition = location;
							return;
						}

						// update location
						var currentPosition = location.Value;

						// calculate distance
						var distanceDelta = currentPosition.DistanceInMeters(previousPosition.Value);
						distanceSinceLastPrompt += distanceDelta;

						// With the default 10 statute miles, this needs more than about 16,093
						// meters since the last prompt.
						if (distanceSinceLastPrompt > DistanceIntervalForPromptInMeters)
						{
							// need to prompt based on stationary state
							if (stationaryTimer == null)
							{
								// the distance has been exceeded, start a stationary timer that prompts once we stay idle
								ElapsedEventHandler elapsedEventHandler = (sender, e) => TriggerConditionPrompt(); // prompt condition on timer elapsed
								// Arms the countdown at the current position; returning here skips
								// the update of previousPosition below.
								stationaryTimer = new TimerState(currentPosition, elapsedEventHandler, StationaryTimeInMinutes);
								return;
							}
							else
							{
								// we know we have already started a stationary timer, we haven't triggered the timer event yet, see if we are actually stationary
								if (stationaryTimer.Coordinate.DistanceInMeters(currentPosition) > StationaryDistanceInMeters)
								{
									// we have left the stationary zone, restart the stationary timer from the current position
									stationaryTimer.Timer.Dispose();

									ElapsedEventHandler elapsedEventHandler = (sender, e) => TriggerConditionPrompt(); // prompt condition on timer elapsed
									stationaryTimer = new TimerState(currentPosition, elapsedEventHandler, StationaryTimeInMinutes);
								}
							}
						}

						// remember last position
						previousPosition = currentPosition;
					}
					else
					{
						// Leaves any armed stationary timer running; only distance and position
						// are cleared.
						distanceSinceLastPrompt = 0;
						previousPosition = null;
					}
				} catch (Exception e) {
					// Failures are logged and dropped so one bad update does not end the
					// subscription.
					this.Log().Warn(e, "Failed to listen for auto prompt conditions.");
				}
			});
		}

		/// <summary>
		/// Runs on the timer's thread; clearing distance and the timer means the next prompt needs
		/// another full distance interval and a new stationary wait.
		/// </summary>
		private void TriggerConditionPrompt()
		{
			distanceSinceLastPrompt = 0;
			stationaryTimer.Timer.Dispose();
			stationaryTimer = null;
			ShowRidingConditionsPopupEvent?.Invoke(this, null);
		}

		/// <summary>
		/// This class is used to keep the timer alive and
		/// to store the last known location
		/// </summary>
		class TimerState
		{
			/// <summary>
			/// Converts minutes to whole milliseconds, so 15 gives 900000 and 0.5 gives 30000, and
			/// starts a repeating timer that keeps firing until it is disposed.
			/// </summary>
			public TimerState(GeoCoordinate coordinate, ElapsedEventHandler callback, double intervalInMinutes)
			{
				var intervalInMilliSeconds = (int) (TimeSpan.FromMinutes(intervalInMinutes).TotalMilliseconds);
				Timer = new Timer(intervalInMilliSeconds);
				Timer.Elapsed += callback;
				Coordinate = coordinate;
				Timer.Start();
			}

			public TimerState(Timer timer, GeoCoordinate coordinate)
			{
				Timer = timer;
				Coordinate = coordinate;
			}

			public Timer Timer { get; set; }
			public GeoCoordinate Coordinate { get; set; }
		}
	}
}
