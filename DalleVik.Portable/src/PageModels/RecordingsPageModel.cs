/*
 * Mirrors the ride recording service's state for the Rides tab and shows totals over the stored
 * rides and waypoints. The service's PropertyChanged events are re-raised here under the same
 * names, so ActiveRide, IsRecording and IsPaused update along with it. Totals load on every
 * navigation to the page, and again whenever a ride or waypoint repository update message arrives
 * on the main thread. The commands call straight into the recording service or publish messages
 * for the map.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using XLabs.Platform.Device;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// The Rides tab: start, pause, resume and stop a tracked ride, drop a waypoint, and the totals of the stored rides and waypoints.
    /// </summary>
    public class RecordingsPageModel : PageModelBase
    {
        readonly IRideRecordingService rideRecordingService;
        readonly IRideService rideService;
        readonly WaypointRepository waypointRepository;
        int totalRideCount, totalWaypointCount;
        double totalMeters;
        TimeSpan totalTime;

        public RecordingsPageModel(IRideRecordingService rideRecordingService, IRideService rideService, WaypointRepository waypointRepository, IDisplay display)
        {
            this.rideRecordingService = rideRecordingService;
            this.rideService = rideService;
            this.waypointRepository = waypointRepository;
            Display = display;
            rideRecordingService.PropertyChanged += OnRecordingChanged;
            // These names go into the base's UnitDependentProperties list, since their text
            // depends on the unit setting.
            UnitDependentProperties.AddRange(new[] { nameof(UserPreferredUnitsFull), nameof(TotalDistanceText), nameof(TotalDistanceUnitsText) });
            this.SubscribeOnMainThread<RepositoryUpdatedMessage<RideRecording>>(async _ => await LoadTotals());
            this.SubscribeOnMainThread<RepositoryUpdatedMessage<Waypoint>>(async _ => await LoadTotals());
        }

        public IDisplay Display { get; }

        public RideRecording ActiveRide => rideRecordingService.ActiveRide;

        public bool IsRecording => rideRecordingService.IsRecording;

        public bool IsPaused => rideRecordingService.IsPaused;

        public string UserPreferredUnitsFull => ModelBase.StaticUseMetricUnits ? "Kilometers" : "Miles";

        public string TotalRideCount => totalRideCount.ToString();

        public string TotalWaypointCount => totalWaypointCount.ToString();

        public string TotalDistanceText => UserUnitsConverter.Number(totalMeters, UserUnits.MiKm, "F1");

        public string TotalDistanceUnitsText => UserUnitsConverter.Units(UserUnits.MiKm);

        public TimeSpan TotalTime => totalTime;

        /// <summary>
        /// Toggles only between pause and resume; starting and stopping use the separate commands.
        /// </summary>
        public CommandEx RecordButtonTapped => new CommandEx(() => IsPaused ? rideRecordingService.ResumeRecording() : rideRecordingService.PauseRecording(), null, "RecordButtonTapped");

        public CommandEx TrackedRideRecordStartCommand => new CommandEx(() => rideRecordingService.StartRecording(), null, "TrackedRideRecordStartCommand");

        public CommandEx TrackedRideRecordPauseCommand => new CommandEx(() => rideRecordingService.PauseRecording(), null, "TrackedRideRecordPauseCommand");

        public CommandEx TrackedRideRecordUnpauseCommand => new CommandEx(() => rideRecordingService.ResumeRecording(), null, "TrackedRideRecordUnpauseCommand");

        public CommandEx TrackedRideRecordStopCommand => new CommandEx(() => rideRecordingService.StopRecording(), null, "TrackedRideRecordStopCommand");

        /// <summary>
        /// Publishes two messages in this order: first a map item detail navigation with a
        /// NoDrawerViewModel, then the add-waypoint request.
        /// </summary>
        public CommandEx AddWaypointCommand => new CommandEx(() =>
        {
            this.Publish(new NavigateToMapItemDetailMessage(new NoDrawerViewModel()));
            this.Publish(new AddWaypointMessage());
        }, "AddWaypointCommand");

        /// <summary>
        /// Both list commands open the same tabbed page and differ only in the page model type
        /// passed as the parameter.
        /// </summary>
        public CommandEx ShowTrackedRideCommand => new CommandEx(() => NavigateTo<ItemListTabbedPageModel>(typeof(RidesListPageModel)), "ShowTrackedRideCommand");

        public CommandEx ShowWaypointListCommand => new CommandEx(() => NavigateTo<ItemListTabbedPageModel>(typeof(WaypointsListPageModel)), "ShowWaypointListCommand");

        protected override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs) => LoadTotals();

        void OnRecordingChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwarded by name alone; only names that match a property here, such as IsRecording,
            // affect bindings.
            RaisePropertyChanged(e.PropertyName);
        }

        async Task LoadTotals()
        {
            // Only finished rides, those with a StopTime, are counted; a ride still being recorded
            // is left out of all three ride totals.
            var rides = (await rideService.Get()).Where(r => r.StopTime != null).ToList();
            totalRideCount = rides.Count;
            totalMeters = rides.Sum(r => r.TotalLengthMeters);
            // Active times are summed as ticks, so rides of 1:30:00 and 0:45:00 give a TotalTime
            // of 2:15:00.
            totalTime = new TimeSpan(rides.Sum(r => r.ActiveLengthTime.Ticks));
            totalWaypointCount = (await waypointRepository.GetAll()).Count();
            // The units text is not raised here, since it does not depend on the loaded data.
            foreach (var name in new[] { nameof(TotalRideCount), nameof(TotalWaypointCount), nameof(TotalDistanceText), nameof(TotalTime) })
                RaisePropertyChanged(name);
        }
    }
}
