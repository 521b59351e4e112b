/*
 * Runs a recorded ride through the states kept in IsRecording, IsPaused and ActiveRide.
 * StartRecording creates and stores a ride, then Begin starts the recorder; pause and resume add
 * events and store the ride; StopRecording closes it and clears the state. GPS fixes reach
 * OnGpsUpdate and add distance to the active ride. Initialize repairs a ride left incomplete by
 * resuming or closing it. Changes go out through PropertyChanged, and start, stop and saved
 * messages through the event hub.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services.GroupRide;
using DalleVik.Portable.Services.Permissions;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Records the rider's own ride: the platform's recorder service writes the positions to the ride's positions file,
    /// this class keeps the ride's events (start, pause, resume, stop) and distance, stores the ride and tells the app.
    /// </summary>
    public abstract class RideRecordingServiceBase : IRideRecordingService, IEnableLogger
    {
        private readonly IRideRecordingRepository rideRepository;
        private readonly IUnfinishedTrackedRideNotification unfinishedTrackedRideNotification;
        private readonly ISingletonRepository<User> userRepository;
        private readonly ISubRideRecordingService gpsRecorderService;
        private readonly IRideTypeService rideTypeService;
        private readonly IEventHub eventHub;
        private readonly IPermissionService permissionService;
        private readonly IGpsFilterProcessor gpsFilterProcessor;
        private readonly IRideRecordingProcessor rideRecordingProcessor;
        private readonly IThreadInvocationHelper uiThreadInvocation;
        /// <summary>
        /// The last fix counted, or passed over while paused; the next distance is measured from
        /// it, and it is null until a new ride's first fix.
        /// </summary>
        private PositionDetail lastPosition;
        /// <summary>
        /// Start of the current ride, cut to whole seconds; fixes stamped earlier belong to an
        /// earlier ride and are ignored.
        /// </summary>
        private DateTime countFrom;
        /// <summary>
        /// When false, GPS updates and the timer skip raising the ride's property changes;
        /// recording and distance go on.
        /// </summary>
        private bool liveUpdates = true;
        private RideRecording activeRide;
        private bool isRecording;
        private bool isPaused;
        private bool isRecordingReady;

        protected RideRecordingServiceBase(
            IConfigurationService configService,
            IRideRecordingRepository rideRepository,
            IUnfinishedTrackedRideNotification unfinishedTrackedRideNotification,
            ISingletonRepository<User> userRepository,
            ILocationService locationService,
            IThreadInvocationHelper uiThreadInvocation,
            IBackgroundService backgroundService,
            ISubRideRecordingService gpsRecorderService,
            IRideTypeService rideTypeService,
            IEventHub eventHub,
            IPermissionService permissionService,
            Func<IGroupRideStateService> groupRideStateService,
            IUserDialogs userDialogService,
            IGpsFilterProcessor gpsFilterProcessor,
            IRideRecordingProcessor rideRecordingProcessor,
            DeviceInformationServiceBase deviceInformationService)
        {
            this.rideRepository = rideRepository;
            this.unfinishedTrackedRideNotification = unfinishedTrackedRideNotification;
            this.userRepository = userRepository;
            this.gpsRecorderService = gpsRecorderService;
            this.rideTypeService = rideTypeService;
            this.eventHub = eventHub;
            this.permissionService = permissionService;
            this.gpsFilterProcessor = gpsFilterProcessor;
            this.rideRecordingProcessor = rideRecordingProcessor;
            this.uiThreadInvocation = uiThreadInvocation;
            // Subscribed for the service's whole life; OnGpsUpdate returns at once while no ride
            // is active.
            gpsRecorderService.OnGpsUpdate += OnGpsUpdate;
            // A stop asked for from the notification runs StopRecording without the subscriber
            // awaiting it.
            eventHub.SubscribeWithKeepAlive<RideRecordingStopFromNotificationMessage>(_ => StopRecordingFromBackground().Forget());
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public RideRecording ActiveRide { get => activeRide; private set => Set(ref activeRide, value); }
        public bool IsRecordingReady { get => isRecordingReady; private set => Set(ref isRecordingReady, value); }
        public bool IsRecording { get => isRecording; private set => Set(ref isRecording, value); }
        public bool IsPaused { get => isPaused; private set => Set(ref isPaused, value); }

        public abstract Task<bool> ShouldPromptToKeepPhoneUnpluggedDuringRideTracking();

        /// <summary>
        /// Offers to continue a ride that was cut off (the app was killed while recording); declined, it is closed where its positions end.
        /// </summary>
        public async Task Initialize()
        {
            // Readiness depends only on the platform supporting the recorder service.
            IsRecordingReady = gpsRecorderService.PlatformSupportsRideRecordingService();
            var unfinished = await rideRepository.GetMostRecentIncompleteRide();
            // Skipped while already recording; otherwise the user's answer decides whether the
            // ride resumes or is closed.
            if (unfinished != null && !IsRecording)
                await RepairAbortedRecording(unfinished.Guid, await unfinishedTrackedRideNotification.ShouldResumeRide(unfinished));
        }

        public async Task EnsureRecordingAvailable()
        {
            var permission = await permissionService.RequestLocationPermissions();
            // Granted and GrantedWithoutAsking both pass; any other status throws
            // UserReadyException with the location alert, and the recorder service is not started.
            if (permission != PermissionStatus.Granted && permission != PermissionStatus.GrantedWithoutAsking)
                throw new UserReadyException(GlobalAlert.GPSNeedsAccessToLocationServices);
            await gpsRecorderService.StartService();
        }

        public async Task StartRecording()
        {
            // A second start while recording does nothing, so only one ride is open at a time.
            if (IsRecording)
                return;
            await EnsureRecordingAvailable();
            var user = await userRepository.Get();
            var ride = new RideRecording
            {
                Name = string.Format("Ride {0:g}", DateTime.Now),
                UserGuid = user?.Guid ?? Guid.Empty,
                AppSku = rideTypeService.CurrentRideType,
            };
            ride.AddRideEvent(RideRecording.RideEvent.Start);
            ride.PositionsFile = ride.GetDefaultPositionsFilename().EnsureLogExtension();
            // Stored with its Start event and positions file before recording begins.
            await rideRepository.Upsert(ride);
            await Begin(ride, false);
        }

        public async Task PauseRecording()
        {
            // Does nothing unless a ride is recording and not yet paused; Resume likewise needs a
            // paused recording.
            if (!IsRecording || IsPaused)
                return;
            ActiveRide.AddRideEvent(RideRecording.RideEvent.Pause);
            IsPaused = true;
            await rideRepository.Upsert(ActiveRide);
        }

        public async Task ResumeRecording()
        {
            if (!IsRecording || !IsPaused)
                return;
            ActiveRide.AddRideEvent(RideRecording.RideEvent.Resume);
            IsPaused = false;
            await rideRepository.Upsert(ActiveRide);
            // Resume sends a start message with isResume true, but no RideRecordingMessage as
            // Begin does.
            eventHub.Publish(new RideRecordingStartMessage(true));
        }

        public async Task StopRecording()
        {
            // Kept in a local so the ride can still be stored and announced after ActiveRide is
            // cleared.
            var ride = ActiveRide;
            if (!IsRecording || ride == null)
                return;
            await gpsRecorderService.StopRecording();
            // A ride stopped while paused first gets a Resume, so its last Pause is closed before
            // Stop.
            if (IsPaused)
                ride.AddRideEvent(RideRecording.RideEvent.Resume);
            ride.AddRideEvent(RideRecording.RideEvent.Stop);
            await rideRepository.Upsert(ride);
            IsPaused = false;
            IsRecording = false;
            // Clearing ActiveRide also ends Begin's one-second timer at its next tick.
            ActiveRide = null;
            eventHub.Publish(new RideRecordingStopMessage());
            eventHub.Publish(new RideRecordingMessage(false));
            eventHub.Publish(new RideRecordingSavedMessage { Guid = ride.Guid });
        }

        public Task StopRecordingFromBackground() => StopRecording();

        public async Task RepairAbortedRecording(Guid rideGuid, bool shouldResumeRide)
        {
            var ride = await rideRepository.Get(rideGuid.ToString());
            if (ride == null)
                return;
            // A null positions log counts as empty, giving a path of 0 and no start coordinate.
            var positions = await rideRepository.GetRidePositionLogs(ride) ?? new List<PositionDetail>();
            // The larger of the stored length and the logged path wins. Example: stored 1200 m and
            // a logged path of 1350 m give 1350 m.
            ride.TotalLengthMeters = Math.Max(ride.TotalLengthMeters, PathLength(positions));
            ride.GeoCoordinate = positions.FirstOrDefault();
            if (shouldResumeRide)
            {
                // Resuming continues from the last logged fix. Begin with isResume true keeps
                // lastPosition and leaves countFrom as it is, so lastPosition alone screens out
                // old fixes.
                lastPosition = positions.LastOrDefault();
                await gpsRecorderService.StartService();
                await Begin(ride, true);
                return;
            }
            // Declined: the ride gets its Stop event and is stored and announced as saved, without
            // starting the recorder.
            ride.AddRideEvent(RideRecording.RideEvent.Stop);
            await rideRepository.Upsert(ride);
            eventHub.Publish(new RideRecordingSavedMessage { Guid = ride.Guid });
        }

        public void StartRideRecordingLiveUpdates() => liveUpdates = true;

        public void StopRideRecordingLiveUpdates() => liveUpdates = false;

        private async Task Begin(RideRecording ride, bool isResume)
        {
            // The GPS filter starts fresh on every start or resume.
            await gpsFilterProcessor.Reset();
            if (!isResume)
                (lastPosition, countFrom) = (null, new DateTime(DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond)); // fix times travel as whole seconds
            // The recorder starts before the state changes, so if it throws, the service is left
            // not recording.
            await gpsRecorderService.StartRecording(ride);
            ActiveRide = ride;
            IsPaused = false;
            IsRecording = true;
            // The ride's duration follows the clock and never notifies on its own: raised each second while it is recorded.
            uiThreadInvocation.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (liveUpdates && ActiveRide == ride)
                    ride.RaiseRidePropertyChanges();
                // Returning false stops the timer once this ride is no longer the active one, as
                // after a stop.
                return ActiveRide == ride;
            });
            // Subscribers get the start message first, then the recording-on message.
            eventHub.Publish(new RideRecordingStartMessage(isResume));
            eventHub.Publish(new RideRecordingMessage(true));
        }

        /// <summary>
        /// Adds the distance of each kept position while recording and not paused; each update holds the last few fixes (also
        /// those of the ride before), of which only those given since the ride started and newer than the last one counted
        /// are new. The first kept position places the ride. Fixes given while paused are passed over for good: the first one
        /// after resume counts from the last of them.
        /// </summary>
        private void OnGpsUpdate(IList<PositionDetail> recent)
        {
            var ride = ActiveRide;
            if (ride == null || recent == null)
                return;
            // Example: with countFrom 10:00:03 and lastPosition at 10:00:07, fixes at 10:00:02,
            // 10:00:07 and 10:00:08 leave only 10:00:08.
            var given = recent.Where(p => p.DateTime >= countFrom && (lastPosition == null || p.DateTime > lastPosition.DateTime)).ToList();
            if (IsPaused)
            {
                // No distance is added while paused, but the first fix still places the ride if
                // nothing has yet.
                if (lastPosition == null && given.Count > 0)
                    ride.GeoCoordinate = given[0];
                // lastPosition still moves ahead, so fixes from the pause are never counted after
                // resume; the first distance afterwards is measured from the last paused fix.
                lastPosition = given.LastOrDefault() ?? lastPosition;
                return;
            }
            foreach (var position in given)
            {
                // The first fix of a ride adds 0 and is kept without filtering.
                var delta = lastPosition == null ? 0 : Distance(lastPosition, position);
                // A fix the filter rejects is skipped and does not move lastPosition, so the next
                // distance is measured from the last kept fix.
                if (lastPosition != null && !gpsFilterProcessor.ProcessGpsUpdate(position, lastPosition, delta))
                    continue;
                if (lastPosition == null)
                    ride.GeoCoordinate = position;
                ride.TotalLengthMeters += delta;
                lastPosition = position;
            }
            // Runs on the whole ride after every batch, even when no new fix was kept.
            rideRecordingProcessor.ProcessInProgressRideRecording(ride);
            if (liveUpdates)
                ride.RaiseRidePropertyChanges();
        }

        /// <summary>
        /// Sums distances between neighbouring positions: A, B, C give d(A,B) + d(B,C); fewer than
        /// two positions give 0.
        /// </summary>
        private static double PathLength(IList<PositionDetail> positions) =>
            positions.Zip(positions.Skip(1), Distance).Sum();

        /// <summary>
        /// Only latitude and longitude are passed on, so altitude plays no part in the distance.
        /// </summary>
        private static double Distance(PositionDetail a, PositionDetail b) =>
            new GeoCoordinate(a.Latitude, a.Longitude).DistanceInMeters(new GeoCoordinate(b.Latitude, b.Longitude));

        /// <summary>
        /// Raises PropertyChanged with the calling property's name, and only when the value differs
        /// by default equality.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
