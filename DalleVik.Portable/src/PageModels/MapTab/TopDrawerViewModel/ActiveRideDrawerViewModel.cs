/*
 * Presents live statistics for one ride recording in a top map drawer and keeps them current while
 * the drawer is open. OnNavigatedTo receives the RideRecording, selects it in the ride recording
 * state service, and hooks the ride's PropertyChanged, the foreground session and selection-change
 * events. It also builds DoneCommand to undo all of that. For rides that are not
 * ConnectedRideRecording, a timer runs the recording processor once at start and then every
 * minute, stopping when the foreground session ends and restarting when it resumes. Connected
 * rides skip processing and publish EntityLocateMessage instead. Every display property is
 * computed from Ride on read, so source changes are turned into change notifications for the
 * dependent properties rather than stored values.
 */
namespace DalleVik.Portable.PageModels
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading.Tasks;
    using System.Timers;
    using Acr.UserDialogs;
    using DalleVik.Portable.Common.Events;
    using DalleVik.Portable.Extensions;
    using DalleVik.Portable.Models;
    using DalleVik.Portable.Models.Messages;
    using DalleVik.Portable.PageModels.MapTab.TopDrawerViewModel;
    using DalleVik.Portable.Services;
    using DalleVik.Portable.Services.Http;
    using DalleVik.Portable.Services.Share;
    using Splat;
    using Units = DalleVik.Portable.Models.Units;
    using Timer = System.Timers.Timer;

    [ExcludeFromCodeCoverage]
    public class ActiveRideDrawerViewModel : TopDrawerViewModel, IEnableLogger, IDrawerWithNavigation
    {
        /// <summary>
        /// Interval of the processing timer in milliseconds; 60000 ms is one minute.
        /// </summary>
        private const int ProcessorIntervalMS = 60000;
        private readonly IRideRecordingProcessor rideRecordingProcessor;
        private readonly IForegroundTrackerService foregroundTrackerService;
        private readonly IRideRecordingStateService rideRecordingStateService;
        /// <summary>
        /// Token returned by the UI-thread subscription to UseMetricChangedMessage made in the
        /// constructor.
        /// </summary>
        private object useMetricChangedToken;
        /// <summary>
        /// Null whenever processing is not running; StopRideProcessor nulls it and
        /// ForegroundTrackerService_SessionChanged tests for null to decide whether to restart.
        /// </summary>
        private Timer processorTimer;
        private object parentModel;

        public ActiveRideDrawerViewModel(
            IAuthenticationService authenticationService,
            IUserDialogs dialogService,
            IConfigurationService configurationService,
            IExternalShareService shareService,
            IEventHub eventHub,
            ITopDrawerNavigationService topDrawerNavigationService,
            IFeatureService featureService,
            INavigationService navigationService,
            IRideRecordingProcessor rideRecordingProcessor,
            IForegroundTrackerService foregroundTrackerService,
            IRideRecordingStateService rideRecordingStateService,
            IThreadInvocationHelper threadHelper)
                : base(
                      authenticationService,
                      dialogService,
                      configurationService,
                      shareService,
                      eventHub,
                      topDrawerNavigationService,
                      featureService,
                      navigationService,
                      threadHelper)
        {
            this.rideRecordingProcessor = rideRecordingProcessor;
            this.foregroundTrackerService = foregroundTrackerService;
            this.rideRecordingStateService = rideRecordingStateService;

            if (this.useMetricChangedToken == null)
            {
                // A metric setting change needs no recomputation here; UpdateUnits re-raises
                // notifications so bindings read the unit values again.
                this.useMetricChangedToken = this.eventHub.SubscribeOnUiThread<UseMetricChangedMessage>(msg =>
                {
                    this.UpdateUnits();
                });
            }
        }

        private void RideRecordingStateService_SelectedCurrentRideChanged(object sender, RideRecording e)
        {
            // Closes the drawer when the selection becomes null or any ride other than the one
            // shown; reselecting the same ride keeps it open.
            if (e == null || e != this.Ride)
            {
                this.CloseDrawerCommand.Execute(null);
            }
        }

        public object ParentModel
        {
            get => this.parentModel;
            set
            {
                // The static Equals handles null on either side, so assigning null twice raises no
                // notification.
                if (Equals(this.parentModel, value))
                {
                    return;
                }

                this.parentModel = value;
                this.RaisePropertyChanged();
            }
        }

        // Ride Specific Properties
        public RideRecording Ride
        {
            // Typed view of the base Model; yields null when Model holds anything other than a
            // RideRecording.
            get => this.Model as RideRecording;
            set
            {
                // Every derived statistic reads through Ride, so each one is re-announced here for
                // bindings to pick up the new ride.
                this.Model = value;
                this.RaisePropertyChanged(nameof(TotalRideDurationInSeconds));
                this.RaisePropertyChanged(nameof(StoppedRideDurationInSeconds));
                this.RaisePropertyChanged(nameof(MovingRideDurationInSeconds));
                this.RaisePropertyChanged(nameof(AverageSpeed));
                this.RaisePropertyChanged(nameof(TotalRideDistance));
                this.RaisePropertyChanged(nameof(ElevationChange));
                this.RaisePropertyChanged(nameof(MinElevation));
                this.RaisePropertyChanged(nameof(MaxElevation));
                this.RaisePropertyChanged(nameof(ShowElevation));
                this.RaisePropertyChanged(nameof(VehicleName));
                this.RaisePropertyChanged();
            }
        }

        public int? TotalRideDurationInSeconds
        {
            // The double TotalSeconds is cast to int, which truncates: 125.9 s shows as 125.
            get => (int?)this.Ride?.ActiveLengthTime.TotalSeconds;
        }

        public int? StoppedRideDurationInSeconds
        {
            get => this.Ride?.StoppedTimeInSeconds;
        }

        public int? MovingRideDurationInSeconds
        {
            // Active time minus stopped time, truncated to whole seconds: 600.7 s active and 120 s
            // stopped give 480.7, shown as 480; a null stopped time lifts the whole result to
            // null.
            get => this.Ride == null
                ? null
                : (int?)(this.Ride.ActiveLengthTime.TotalSeconds - (double?)this.Ride.StoppedTimeInSeconds);

        }

        public Units.Speed? AverageSpeed
        {
            // Null when there is no ride or it has no average speed; otherwise the stored value is
            // taken as metres per second and narrowed to float.
            get => this.Ride?.AverageSpeed == null
                ? (Units.Speed?)null
                : Units.Speed.InMetersPerSecond((float)this.Ride.AverageSpeed.Value);
        }

        public Units.Distance? TotalRideDistance
        {
            get => this.Ride == null
                ? (Units.Distance?)null
                : Units.Distance.InMeters(this.Ride.TotalLengthMeters);
        }

        public Units.Distance? ElevationChange
        {
            get
            {
                var high = this.Ride?.MaxElevation;
                var low = this.Ride?.MinElevation;

                // Lifted subtraction: a missing ride or either missing elevation makes the
                // difference null before conversion; with max 350 and min 120 the change is 230
                // metres.
                return Units.Distance.InMeters(high - low);
            }
        }

        public Units.Distance? MinElevation
        {
            // Both elevation properties pass a possibly null metre value straight to
            // Units.Distance.InMeters.
            get => Units.Distance.InMeters(this.Ride?.MinElevation);
        }

        public Units.Distance? MaxElevation
        {
            get => Units.Distance.InMeters(this.Ride?.MaxElevation);
        }

        public bool ShowElevation
        {
            // Elevation is shown only for ConnectedRideRecording rides.
            get => this.Ride is ConnectedRideRecording;
        }

        public string VehicleName
        {
            get
            {
                // Connected rides name their vehicle; any other ride, including a null one, falls
                // back to the ActiveRideRecordingThisPhone resource string.
                if (this.Ride is ConnectedRideRecording connectedRideRecording)
                {
                    return connectedRideRecording.VehicleName;
                }
                else
                {
                    return StringResources.ActiveRideRecordingThisPhone;
                }
            }
        }

        /// <summary>
        /// A parameter that is not a RideRecording leaves the drawer without a ride and subscribes
        /// to nothing.
        /// </summary>
        public override Task OnNavigatedTo(object parameter)
        {
            if (parameter is RideRecording rideRecording)
            {
                this.Ride = rideRecording;
                this.Ride.PropertyChanged += this.Ride_PropertyChanged;
                this.foregroundTrackerService.SessionChanged += this.ForegroundTrackerService_SessionChanged;
                // DoneCommand undoes each subscription made below and stops processing before
                // clearing the selection.
                this.DoneCommand = new CommandEx(async () =>
                {
                    this.Ride.PropertyChanged -= this.Ride_PropertyChanged;
                    this.foregroundTrackerService.SessionChanged -= this.ForegroundTrackerService_SessionChanged;
                    // Removed before ClearSelectedRide, so a null selection caused by the clear
                    // cannot reach the handler and run CloseDrawerCommand.
                    this.rideRecordingStateService.SelectedCurrentRideChanged -= this.RideRecordingStateService_SelectedCurrentRideChanged;
                    this.StopRideProcessor();
                    await this.rideRecordingStateService.ClearSelectedRide();
                });

                // The ride is selected before the selection handler is attached, so the handler
                // reacts only to later selection changes.
                this.rideRecordingStateService.SelectedCurrentRide = rideRecording;
                this.StartRideProcessor();
                this.rideRecordingStateService.SelectedCurrentRideChanged += this.RideRecordingStateService_SelectedCurrentRideChanged;

                // Connected rides publish an EntityLocateMessage with the ride here and again
                // whenever TotalLengthMeters changes.
                if (this.Ride is ConnectedRideRecording)
                {
                    this.eventHub.Publish(new EntityLocateMessage(this.Ride));
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Active-ride drawers never offer sharing.
        /// </summary>
        protected override bool IsModelShareable()
        {
            return false;
        }

        /// <summary>
        /// Connected rides are read-only; every other ride is editable.
        /// </summary>
        protected override bool IsModelReadOnly()
        {
            if (this.Ride is ConnectedRideRecording)
            {
                return true;
            }

            return false;
        }

        private void StartRideProcessor()
        {
            if (this.Ride is ConnectedRideRecording)
            {
                // No need to process connected ride recording
                return;
            }

            // Kickoff immediately then once every minute
            this.ProcessRide();

            // System.Timers.Timer repeats by default, so ProcessRide runs every
            // ProcessorIntervalMS after the immediate run above; with no SynchronizingObject set,
            // Elapsed is raised on a thread-pool thread.
            this.processorTimer = new Timer(ProcessorIntervalMS);
            this.processorTimer.Elapsed += this.ProcessorTimer_Elapsed;
            this.processorTimer.Start();
        }

        /// <summary>
        /// Does nothing when no timer is running; afterwards the timer field is null, which is the
        /// state the session handler restarts from.
        /// </summary>
        private void StopRideProcessor()
        {
            if (this.processorTimer != null)
            {
                this.processorTimer.Stop();
                this.processorTimer = null;
            }
        }

        private void ProcessorTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.ProcessRide();
        }

        private void ForegroundTrackerService_SessionChanged(object sender, SessionChangedEventArgs e)
        {
            // An active session with no timer restarts processing with an immediate run; an active
            // session with a timer already running changes nothing; an inactive session stops it.
            if (e.IsSessionActive && this.processorTimer == null)
            {
                // We've put ourselves in the foreground, likely after a deep sleep
                // The timer has gone to sleep along with us so restart it
                this.StartRideProcessor();
            }
            else if (!e.IsSessionActive)
            {
                StopRideProcessor();
            }
        }

        /// <summary>
        /// Runs the recording processor on the current ride, then re-raises the unit-dependent
        /// properties so the drawer shows the processed values.
        /// </summary>
        private void ProcessRide()
        {
            this.rideRecordingProcessor.ProcessInProgressRideRecording(this.Ride);
            this.UpdateUnits();
        }

        private void Ride_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // nameof yields only the member name, so these compare against plain names such as
            // ActiveLengthTime; unlisted property names are ignored.
            if (e.PropertyName == nameof(this.Ride.ActiveLengthTimeFormatted) || e.PropertyName == nameof(this.Ride.ActiveLengthTime))
            {
                this.RaisePropertyChanged(nameof(TotalRideDurationInSeconds));
                this.RaisePropertyChanged(nameof(StoppedRideDurationInSeconds));
                this.RaisePropertyChanged(nameof(MovingRideDurationInSeconds));
                this.RaisePropertyChanged(nameof(AverageSpeed));
            }
            else if (e.PropertyName == nameof(this.Ride.StoppedTimeInSeconds))
            {
                this.RaisePropertyChanged(nameof(StoppedRideDurationInSeconds));
                this.RaisePropertyChanged(nameof(MovingRideDurationInSeconds));
            }
            else if (e.PropertyName == nameof(this.Ride.TotalLengthMeters))
            {
                this.RaisePropertyChanged(nameof(TotalRideDistance));

                if (this.Ride is ConnectedRideRecording)
                {
                    this.eventHub.Publish(new EntityLocateMessage(this.Ride));
                }
            }
        }

        /// <summary>
        /// Called after each processing run and on UseMetricChangedMessage; re-raises every
        /// unit-dependent property plus the stopped and moving durations.
        /// </summary>
        private void UpdateUnits()
        {
            // Units might have changed
            RaisePropertyChanged(nameof(AverageSpeed));
            RaisePropertyChanged(nameof(TotalRideDistance));
            RaisePropertyChanged(nameof(ElevationChange));
            RaisePropertyChanged(nameof(MinElevation));
            RaisePropertyChanged(nameof(MaxElevation));
            RaisePropertyChanged(nameof(StoppedRideDurationInSeconds));
            RaisePropertyChanged(nameof(MovingRideDurationInSeconds));
        }
    }
}
