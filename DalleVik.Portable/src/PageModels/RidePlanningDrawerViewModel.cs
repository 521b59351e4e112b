/*
 * Drives a ride-planning drawer that shows one candidate point (a point of interest, waypoint,
 * dealer, public waypoint, ride area, ad hoc position or control point) against the ride planning
 * service's in-progress planned ride. OnNavigatedTo subscribes to hub messages, turns the
 * navigation arguments into the service's CurrentPointOnPlannedRide plus a cloned Model, and calls
 * Configure to pick the done command and build the action buttons. It then draws a preview segment
 * from the last stop to that point and, when ground guidance is on, asks for a routed preview. The
 * button commands add the point as a stop, add, delete or convert control points, start a label
 * edit, or delete one of the point's occurrences. The retainValues flag, set by PauseExitSequence
 * and cleared by ContinueExitSequence or CleanUp, decides whether closing the drawer drops the
 * subscriptions or keeps them for a follow-on flow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.V2;
using PlannedRide = DalleVik.Portable.Models.V2.PlannedRide;
using DalleVik.Portable.Models.V2.PlannedRides;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Share;
using DalleVik.Portable.Storage;
using Device = Xamarin.Forms.Device;

namespace DalleVik.Portable.PageModels
{
    public class RidePlanningDrawerViewModel : TopDrawerViewModel
    {
        /// <summary>
        /// Static, so every instance shares it: BeginEdit sets it while the label editor is open
        /// and FinishEdit clears it.
        /// </summary>
        public static bool SetAsCurrentModal;
        private readonly IRidePlanningService ridePlanningService;
        private readonly IRepository<Dealer> dealerRepository;
        private readonly IViewModelFactory viewModelFactory;
        private readonly DeviceInformationServiceBase display;
        private readonly IMessagingService messagingService;
        /// <summary>
        /// Hub subscription tokens. SubscribeToMessages creates each one only while it is null, and
        /// UnsubscribeFromMessages hands it back to the hub.
        /// </summary>
        private object editWaypointLabelMessageToken;
        private object updateAdhocPositionMessageToken;
        private object updateGGRouteMessageToken;
        private object closeDrawerToken;
        private bool isEditable = true;
        /// <summary>
        /// While true, UnsubscribeFromMessages and the default done command skip teardown, so
        /// subscriptions survive a control-point hand-off. PauseExitSequence sets it;
        /// ContinueExitSequence and CleanUp clear it.
        /// </summary>
        private bool retainValues;
        /// <summary>
        /// Start/end pairs that PreviewRoute last sent for routing. Its catch path reuses this same
        /// list to draw straight fallback segments.
        /// </summary>
        private List<Tuple<ILatLon, ILatLon>> segments;
        private RidePlanningSummaryViewType summaryViewType;
        /// <summary>
        /// Starts with all-null inputs until AssignLabels builds labels for the current point.
        /// </summary>
        private PlannedRideWaypointFeatureLabels featureLabels = new PlannedRideWaypointFeatureLabels(null, null, null);
        private PlannedRideDrawerArguments.ModelTypes modelType;
        private ObservableCollectionEx<RidePlanningButtonViewModel> buttonViewModels = new ObservableCollectionEx<RidePlanningButtonViewModel>();
        /// <summary>
        /// Zero-based indices in the ride's waypoint list at which the current point appears,
        /// matched by OriginalId.
        /// </summary>
        private List<int> stopInstanceOccurrences = new List<int>();
        /// <summary>
        /// Holds the app's primary color until OnNavigatedTo copies the service's selected ride
        /// color, if there is one.
        /// </summary>
        private Xamarin.Forms.Color selectedPlannedRideColor = ColorPalette.PrimaryAppColor;
        private string stopNumberText;
        private string secondStopNumberText;
        private bool hasMoreThanTwoStops;
        private bool showRideStopDisplay;
        private ILatLon currentMarkerPosition;
        /// <summary>
        /// True while a routing spinner runs; stop-adding commands are then disabled unless
        /// isStartingButton is set.
        /// </summary>
        private bool checkGroundGuidanceStatus;
        /// <summary>
        /// Set when the point would become the first stop. No route has to be computed to a first
        /// stop, so adding stays allowed even while routing.
        /// </summary>
        private bool isStartingButton;
        private ILatLon position;

        public RidePlanningDrawerViewModel(
            IAuthenticationService authenticationService,
            IUserDialogs dialogService,
            IConfigurationService configurationService,
            IExternalShareService shareService,
            IEventHub eventHub,
            ITopDrawerNavigationService topDrawerNavigationService,
            IFeatureService featureService,
            INavigationService navigationService,
            IRidePlanningService ridePlanningService,
            IRepository<Dealer> dealerRepository,
            IViewModelFactory viewModelFactory,
            DeviceInformationServiceBase display,
            IMessagingService messagingService,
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
            this.ridePlanningService = ridePlanningService;
            this.dealerRepository = dealerRepository;
            this.viewModelFactory = viewModelFactory;
            this.display = display;
            this.messagingService = messagingService;
        }

        public DeviceInformationServiceBase Display => display;

        public IFeatureService FeatureService => featureService;

        public IMessagingService MessagingService => messagingService;

        public bool IsEditable
        {
            get => isEditable;
            private set
            {
                if (isEditable == value)
                {
                    return;
                }

                isEditable = value;
                RaisePropertyChanged(nameof(IsEditable));
            }
        }

        public RidePlanningSummaryViewType SummaryViewType
        {
            get => summaryViewType;
            set
            {
                if (summaryViewType == value)
                {
                    return;
                }

                summaryViewType = value;
                // The stop-adding command properties build a new CommandEx on every read, so
                // raising AddFeature makes bindings fetch a command whose can-execute reflects the
                // new state.
                RaisePropertyChanged(nameof(AddFeature));
                RaisePropertyChanged(nameof(SummaryViewType));
            }
        }

        /// <summary>
        /// Reads the service's ride on each access rather than holding a copy, so any change made
        /// through it changes the service's state.
        /// </summary>
        public PlannedRide PlannedRide => ridePlanningService.InProgressPlannedRide;

        public PlannedRideWaypointFeatureLabels FeatureLabels
        {
            get => featureLabels;
            private set
            {
                if (Equals(featureLabels, value))
                {
                    return;
                }

                featureLabels = value;
                RaisePropertyChanged(nameof(FeatureLabels));
            }
        }

        public PlannedRideDrawerArguments.ModelTypes ModelType
        {
            get => modelType;
            private set
            {
                if (modelType == value)
                {
                    return;
                }

                modelType = value;
                // Raised for the same reason as in SummaryViewType: bindings re-read the command.
                RaisePropertyChanged(nameof(AddFeature));
                RaisePropertyChanged(nameof(ModelType));
            }
        }

        public ObservableCollectionEx<RidePlanningButtonViewModel> ButtonViewModels
        {
            get => buttonViewModels;
            set
            {
                if (Equals(ButtonViewModels, value))
                {
                    return;
                }

                buttonViewModels = value;
                RaisePropertyChanged(nameof(ButtonViewModels));
            }
        }

        /// <summary>
        /// Also read from the service, so what AssignPropertiesFromPlannedFeature and
        /// AssignPropertiesFromOriginalModel store there shows up here.
        /// </summary>
        public PlannedRideFeature CurrentPointOnPlannedRide => ridePlanningService.CurrentPointOnPlannedRide;

        public List<int> StopInstanceOccurrences
        {
            get => stopInstanceOccurrences;
            set
            {
                if (Equals(StopInstanceOccurrences, value))
                {
                    return;
                }

                // Only replacing the list raises these notifications; adding items to the existing
                // list, as AssignPointInstanceCount does, raises nothing.
                stopInstanceOccurrences = value;
                RaisePropertyChanged(nameof(HasMoreThanTwoInstances));
                RaisePropertyChanged(nameof(StopInstanceOccurrences));
            }
        }

        /// <summary>
        /// Example: occurrences [0, 2, 5] give true; [0, 2] give false.
        /// </summary>
        public bool HasMoreThanTwoInstances => StopInstanceOccurrences.Count > 2;

        public Xamarin.Forms.Color SelectedPlannedRideColor
        {
            get => selectedPlannedRideColor;
            set
            {
                if (selectedPlannedRideColor == value)
                {
                    return;
                }

                selectedPlannedRideColor = value;
                RaisePropertyChanged(nameof(SelectedPlannedRideColor));
            }
        }

        public string StopNumberText
        {
            get => stopNumberText;
            set
            {
                if (string.Equals(stopNumberText, value, StringComparison.Ordinal))
                {
                    return;
                }

                stopNumberText = value;
                RaisePropertyChanged(nameof(StopNumberText));
            }
        }

        public string SecondStopNumberText
        {
            get => secondStopNumberText;
            set
            {
                if (string.Equals(secondStopNumberText, value, StringComparison.Ordinal))
                {
                    return;
                }

                secondStopNumberText = value;
                RaisePropertyChanged(nameof(SecondStopNumberText));
            }
        }

        public bool HasMoreThanTwoStops
        {
            get => hasMoreThanTwoStops;
            set
            {
                if (hasMoreThanTwoStops == value)
                {
                    return;
                }

                hasMoreThanTwoStops = value;
                RaisePropertyChanged(nameof(HasMoreThanTwoStops));
            }
        }

        public bool ShowRideStopDisplay
        {
            get => showRideStopDisplay;
            set
            {
                if (showRideStopDisplay == value)
                {
                    return;
                }

                showRideStopDisplay = value;
                RaisePropertyChanged(nameof(ShowRideStopDisplay));
            }
        }

        /// <summary>
        /// Marker position from UpdateGroundGuidanceRouteMessage. PreviewRoute places it between
        /// the two anchor points when both are set.
        /// </summary>
        public ILatLon CurrentMarkerPosition
        {
            get => currentMarkerPosition;
            set
            {
                if (Equals(currentMarkerPosition, value))
                {
                    return;
                }

                currentMarkerPosition = value;
                RaisePropertyChanged(nameof(CurrentMarkerPosition));
            }
        }

        /// <summary>
        /// Each of these three texts is null unless Model is a TrailSystem; the text itself comes
        /// from the static helpers on RideAreaInfoViewModel.
        /// </summary>
        public string RideAreaIsOpenText => (Model as TrailSystem) is TrailSystem ts
            ? RideAreaInfoViewModel.GetIsOpenText(RideAreaInfoViewModel.GetIsOpen(ts))
            : default;

        public string RideAreaTypeText => (Model as TrailSystem) is TrailSystem ts
            ? RideAreaInfoViewModel.GetTrailSystemTypeText(ts)
            : default;

        public string RideAreaSeasonText => (Model as TrailSystem) is TrailSystem ts
            ? RideAreaInfoViewModel.GetSeasonText(ts)
            : default;

        public async override Task OnNavigatedTo(object parameter)
        {
            // Subscribing before the awaits below lets messages published during them already
            // reach this drawer.
            SubscribeToMessages();

            // Going through the property setter also refreshes the stop-adding commands and the
            // existing buttons.
            CheckGroundGuidanceStatus = await ridePlanningService.ShouldCallGroundGuidance();
            // Cleared so a point left by an earlier drawer is not reused. The assignment methods
            // set a new one; an ad hoc argument without a Position leaves it null.
            ridePlanningService.CurrentPointOnPlannedRide = null;
            if (ridePlanningService.SelectedPlannedRideColor is { } plannedRideColor)
            {
                SelectedPlannedRideColor = Xamarin.Forms.Color.FromHex(plannedRideColor.ToColorString());
            }

            // View type and model type are set first, because both assignment paths and Configure
            // branch on them.
            if (parameter is PlannedRideDrawerArguments arguments)
            {
                SummaryViewType = arguments.SummaryViewType;
                ModelType = arguments.GetModelType();
                // A feature already on the ride is reused as it is; otherwise a feature is derived
                // from the original model.
                if (arguments.PlannedRideFeature is not null)
                {
                    AssignPropertiesFromPlannedFeature(arguments);
                }
                else
                {
                    await AssignPropertiesFromOriginalModel(arguments);
                }

                // IsFeatureInPlannedRide matters only for control points. Without arguments
                // Configure receives null, and the control point branch then adds no buttons.
                Configure(arguments.IsFeatureInPlannedRide);
            }
            else
            {
                Configure();
            }

            // Control point views skip the straight-line and routed preview from the last stop.
            if (SummaryViewType is not RidePlanningSummaryViewType.ControlPoint)
            {
                await CreateLineSegmentsForWaypoint();
            }

            await base.OnNavigatedTo(parameter);
        }

        /// <summary>
        /// Creates a details drawer view model of type T through the factory and gives it this
        /// drawer's Model. Its OnNavigatedTo is started without awaiting and the task is stored on
        /// OnNavigatedToStatus; failures go to PageModelBase.OnNavigatedToExceptionCheck. Returns
        /// null when the factory returns null.
        /// </summary>
        public T GetDetailsDrawerViewModel<T>()
            where T : DrawerViewModelBase
        {
            Type viewModelType = typeof(T);
            T viewModel = viewModelFactory.CreateViewModel<T>(viewModelType);
            if (viewModel != null)
            {
                viewModel.Parameter = Model;
                viewModel.OnNavigatedToStatus = viewModel.OnNavigatedTo(Model);
                viewModel.OnNavigatedToStatus.ContinueWith(completed =>
                    PageModelBase.OnNavigatedToExceptionCheck(completed, viewModelType)).Forget();
            }

            return viewModel;
        }

        /// <summary>
        /// Zero when the ride has no waypoints. It reads FeatureCollection without a null check;
        /// Configure creates an empty collection when it is null.
        /// </summary>
        public int TotalRouteWaypoints => WaypointsExist ? PlannedRide.FeatureCollection.Waypoints.Count() : 0;

        /// <summary>
        /// Each read builds a new command. The button view models keep the instance they were built
        /// with, and UpdateButtonState asks those held instances to re-check CanExecute.
        /// </summary>
        public CommandEx AddFeature => new CommandEx(
            () =>
            {
                AddStopToInProgressPlannedRide();
            },
            () => CanAddStopToInProgressPlannedRide);

        public CommandEx AddControlPointCommand => new CommandEx(
            () =>
            {
                // Pausing keeps subscriptions alive while the control point message is handled
                // elsewhere. convertToWaypoint false adds the point as a control point;
                // ConvertToStopCommand publishes true instead.
                PauseExitSequence();
                eventHub.Publish(new AddControlPointMessage(CurrentPointOnPlannedRide, convertToWaypoint: false));
            },
            () => CanAddStopToInProgressPlannedRide);

        public CommandEx EditCommand => new CommandEx(
            () =>
            {
                BeginEdit();
            });

        public CommandEx DeleteFeature => new CommandEx(
            async (object selectedPoint) =>
            {
                if (selectedPoint is null)
                {
                    return;
                }

                await ShowDeleteWaypointMenu(selectedPoint);
            });

        /// <summary>
        /// This command has no can-execute check, so it stays enabled while a route is being
        /// computed.
        /// </summary>
        public CommandEx DeleteControlPointCommand => new CommandEx(
            () =>
            {
                PauseExitSequence();
                ridePlanningService.DeleteControlPoint(CurrentPointOnPlannedRide);
            });

        public CommandEx ConvertToStopCommand => new CommandEx(
            () =>
            {
                PauseExitSequence();
                eventHub.Publish(new AddControlPointMessage(CurrentPointOnPlannedRide, convertToWaypoint: true));
            },
            () => CanAddStopToInProgressPlannedRide);

        /// <summary>
        /// Used as DoneCommand for control point and ad hoc views. It leaves control-point
        /// adjustment mode when active, then always runs the full exit sequence.
        /// </summary>
        public CommandEx CancelAdjustmentCommand => new CommandEx(
            () =>
            {
                if (ridePlanningService.IsInControlPointAdjustmentMode)
                {
                    ridePlanningService.CancelControlPointAdjustment();
                }

                ContinueExitSequence();
            });

        public ILatLon Position
        {
            get => position;
            private set
            {
                if (Equals(position, value))
                {
                    return;
                }

                position = value;
                RaisePropertyChanged(nameof(Position));
            }
        }

        public bool CheckGroundGuidanceStatus
        {
            get => checkGroundGuidanceStatus;
            set
            {
                if (checkGroundGuidanceStatus == value)
                {
                    return;
                }

                checkGroundGuidanceStatus = value;
                // Raises the three stop-adding commands so bindings fetch fresh instances, and
                // UpdateButtonState re-evaluates the commands already held by the buttons.
                RaisePropertyChanged(nameof(CanAddStopToInProgressPlannedRide));
                RaisePropertyChanged(nameof(AddFeature));
                RaisePropertyChanged(nameof(AddControlPointCommand));
                RaisePropertyChanged(nameof(ConvertToStopCommand));
                UpdateButtonState();
                RaisePropertyChanged(nameof(CheckGroundGuidanceStatus));
            }
        }

        public bool IsStartingButton
        {
            get => isStartingButton;
            set
            {
                if (isStartingButton == value)
                {
                    return;
                }

                isStartingButton = value;
                RaisePropertyChanged(nameof(CanAddStopToInProgressPlannedRide));
                RaisePropertyChanged(nameof(AddFeature));
                RaisePropertyChanged(nameof(AddControlPointCommand));
                RaisePropertyChanged(nameof(ConvertToStopCommand));
                RaisePropertyChanged(nameof(IsStartingButton));
            }
        }

        /// <summary>
        /// Example: the first stop (IsStartingButton true) can be added while the spinner runs; a
        /// later stop can be added only when CheckGroundGuidanceStatus is false.
        /// </summary>
        public bool CanAddStopToInProgressPlannedRide => IsStartingButton || !CheckGroundGuidanceStatus;

        /// <summary>
        /// Runs whichever done command was left in place: the default clean-up,
        /// CancelAdjustmentCommand, or nothing once PauseExitSequence has nulled it.
        /// </summary>
        public override void CleanUpDrawer()
        {
            DoneCommand?.Execute(null);
        }

        /// <summary>
        /// Works synchronously and returns an already completed task.
        /// </summary>
        public Task RefreshAsync(Xamarin.Forms.Color data)
        {
            UpdateRideStopColor(data);
            return Task.CompletedTask;
        }

        protected override bool IsModelShareable() => false; // Don't allow sharing of a map, waypoint, or POI which is being edited on a planned ride.

        protected override bool IsModelSaveable() => false; // We already auto save these.

        protected override void SubscribeToMessages()
        {
            // ??= subscribes only while no token is held, so calling this again after a later
            // navigation adds no second hub subscription for these four messages.
            editWaypointLabelMessageToken ??=
                eventHub.Subscribe<EditWaypointLabelMessage>(message => FinishEdit(message));

            updateAdhocPositionMessageToken ??=
                eventHub.Subscribe<UpdateAdhocPositionMessage>(message =>
                {
                    // Only ad hoc points are renamed to the new coordinates; for every model type
                    // the current point's geometry is moved. Both casts assume waypoint properties
                    // and point geometry.
                    if (ModelType is PlannedRideDrawerArguments.ModelTypes.AdHoc)
                    {
                        ((PlannedRideFeatureWaypointProperties)ridePlanningService.CurrentPointOnPlannedRide
                            .Properties).Name = GetPositionName(message.NewPosition);
                    }

                    ((PlannedRidePointGeometry)ridePlanningService.CurrentPointOnPlannedRide.Geometry)
                        .Coordinate = new GeoCoordinate(message.NewPosition);
                });

            updateGGRouteMessageToken ??=
                eventHub.Subscribe<UpdateGroundGuidanceRouteMessage>(async message =>
                {
                    // The marker position is stored before PreviewRoute reads it for the anchor
                    // segments.
                    CurrentMarkerPosition = message.Position;
                    await PreviewRoute();
                });

            closeDrawerToken ??= eventHub.Subscribe<CloseRidePlanningDrawerMessage>(message =>
            {
                // In an adjustment mode the exit sequence also cancels pending routing, resets the
                // modes and hides the marker; otherwise only CleanUp runs.
                if (ridePlanningService.IsInAnyAdjustmentMode)
                {
                    ContinueExitSequence();

                    return;
                }

                CleanUp();
            });

            // These service events switch CheckGroundGuidanceStatus, which enables or disables the
            // stop-adding buttons.
            ridePlanningService.OnStartGroundGuidanceSpinnerAnimation +=
                RidePlanningService_OnStartGroundGuidanceSpinnerAnimation;
            ridePlanningService.OnStopGroundGuidanceSpinnerAnimation +=
                RidePlanningService_OnStopGroundGuidanceSpinnerAnimation;

            base.SubscribeToMessages();
        }

        protected override void UnsubscribeFromMessages()
        {
            // While retainValues is true nothing is unsubscribed, base subscriptions included, so
            // the drawer keeps reacting after a paused exit.
            if (!retainValues)
            {
                eventHub.Unsubscribe<EditWaypointLabelMessage>(editWaypointLabelMessageToken);
                eventHub.Unsubscribe<UpdateAdhocPositionMessage>(updateAdhocPositionMessageToken);
                eventHub.Unsubscribe<UpdateGroundGuidanceRouteMessage>(updateGGRouteMessageToken);
                eventHub.Unsubscribe<CloseRidePlanningDrawerMessage>(closeDrawerToken);

                ridePlanningService.OnStartGroundGuidanceSpinnerAnimation -=
                    RidePlanningService_OnStartGroundGuidanceSpinnerAnimation;
                ridePlanningService.OnStopGroundGuidanceSpinnerAnimation -=
                    RidePlanningService_OnStopGroundGuidanceSpinnerAnimation;

                base.UnsubscribeFromMessages();
            }
        }

        /// <summary>
        /// Appends the zero-based index of each waypoint whose OriginalId equals the current
        /// point's. Example: waypoints with ids A, B, A and current id A give [0, 2]. Scanning
        /// stops at the first null feature, and a feature without an OriginalId never matches.
        /// </summary>
        protected void AssignPointInstanceCount()
        {
            if (CurrentPointOnPlannedRide is not null)
            {
                var waypointInstanceIndex = 0;
                foreach (var feature in PlannedRide.FeatureCollection.Waypoints)
                {
                    if (feature is null)
                    {
                        return;
                    }

                    string featureOriginalId = ((PlannedRideFeatureWaypointProperties)feature.Properties)?.OriginalId;
                    string currentFeatureOriginalId = ((PlannedRideFeatureWaypointProperties)CurrentPointOnPlannedRide.Properties)?.OriginalId;
                    if (featureOriginalId != null && currentFeatureOriginalId != null &&
                        featureOriginalId.Equals(currentFeatureOriginalId))
                    {
                        StopInstanceOccurrences.Add(waypointInstanceIndex);
                    }

                    waypointInstanceIndex++;
                }
            }
        }

        private void RidePlanningService_OnStartGroundGuidanceSpinnerAnimation(object sender, EventArgs e)
        {
            // A spinner start means a routing request is running.
            CheckGroundGuidanceStatus = true;
        }

        private void RidePlanningService_OnStopGroundGuidanceSpinnerAnimation(object sender, EventArgs e)
        {
            CheckGroundGuidanceStatus = false;
        }

        private void FinishEdit(EditWaypointLabelMessage msg)
        {
            if (PlannedRide.FeatureCollection is not null &&
                PlannedRide.FeatureCollection.Any())
            {
                foreach (PlannedRideFeature feature in PlannedRide.FeatureCollection)
                {
                    // A message with an OriginalId renames the first feature carrying that id.
                    // Without one, the first feature whose point coordinate equals the current
                    // point's is renamed. The loop stops after the first rename.
                    if (!string.IsNullOrEmpty(msg.OriginalId))
                    {
                        if (feature.Properties is PlannedRideFeatureWaypointProperties property &&
                            property.OriginalId is not null &&
                            property.OriginalId.Equals(msg.OriginalId))
                        {
                            ((PlannedRideFeatureWaypointProperties)feature.Properties).Name = msg.Value;
                            break;
                        }
                    }
                    else
                    {
                        if (feature.Geometry is PlannedRidePointGeometry geometryMatch &&
                            geometryMatch.Coordinate.Equals(((PlannedRidePointGeometry)CurrentPointOnPlannedRide.Geometry)
                                .Coordinate))
                        {
                            ((PlannedRideFeatureWaypointProperties)feature.Properties).Name = msg.Value;
                            break;
                        }
                    }
                }

                // The route detail panel is told to refresh only when the collection has features.
                eventHub.Publish(new UpdateRouteDetailPanelMessage());
            }

            // Additional check for CurrentPointOnPlannedRide, previous check may not have edited the name of current point, when edit is happening from selection screen.
            if (((PlannedRideFeatureWaypointProperties)ridePlanningService.CurrentPointOnPlannedRide.Properties).OriginalId == msg.OriginalId)
            {
                ((PlannedRideFeatureWaypointProperties)ridePlanningService.CurrentPointOnPlannedRide.Properties).Name = msg.Value;
            }

            // Without a modal pop-up, SetAsCurrentModal would otherwise remain true.
            SetAsCurrentModal = false;
            // Labels are rebuilt from the renamed point. Both notifications are raised directly
            // because the name was changed in place, so no property setter fired.
            AssignLabels();
            RaisePropertyChanged(nameof(FeatureLabels));
            RaisePropertyChanged(nameof(CurrentPointOnPlannedRide));
        }

        /// <summary>
        /// Generated waypoints show their coordinates as the ad hoc label. A Waypoint model is also
        /// passed as the waypoint. Other non-ad-hoc models pass only their Name. Ad hoc models otherwise
        /// keep their previous labels.
        /// </summary>
        private void AssignLabels()
        {
            // A direct cast: properties of another type throw here. Null properties skip all label
            // work.
            var labelsMatch = (PlannedRideFeatureWaypointProperties)ridePlanningService.CurrentPointOnPlannedRide.Properties;
            if (labelsMatch is not null)
            {
                GeoCoordinate coordinate = ((PlannedRidePointGeometry)ridePlanningService.CurrentPointOnPlannedRide.Geometry).Coordinate;
                string latLongForDisplay = coordinate.GetLatLongForDisplay();
                if (labelsMatch.OriginalType == "generated" &&
                    labelsMatch.FeatureType == "Waypoint")
                {
                    FeatureLabels = new PlannedRideWaypointFeatureLabels(
                        waypoint: null,
                        properties: labelsMatch,
                        modelName: latLongForDisplay);
                }
                else if (ModelType is not PlannedRideDrawerArguments.ModelTypes.AdHoc)
                {
                    // These branches need Model to be set and to derive from ModelBase; the
                    // Waypoint branch also needs Model to be a Waypoint.
                    FeatureLabels = ModelType == PlannedRideDrawerArguments.ModelTypes.Waypoint
                        ? new PlannedRideWaypointFeatureLabels(
                            waypoint: (Waypoint)Model,
                            properties: labelsMatch,
                            modelName: ((ModelBase)Model).Name)
                        : new PlannedRideWaypointFeatureLabels(
                            waypoint: null,
                            properties: labelsMatch,
                            modelName: ((ModelBase)Model).Name);
                }
            }
        }

        /// <summary>
        /// Draws an immediate straight "OffTrail" preview from the ride's last waypoint to the
        /// current point, replacing any earlier preview, and publishes the ride so the map redraws.
        /// PreviewRoute may then replace it with a routed result.
        /// </summary>
        private async Task CreateLineSegmentsForWaypoint()
        {
            IEnumerable<PlannedRideFeature> waypoints = PlannedRide.FeatureCollection?.Waypoints;
            if (waypoints is not null && waypoints.Any() && CurrentPointOnPlannedRide is not null)
            {
                var firstPoint = (PlannedRidePointGeometry)waypoints.Last().Geometry;
                GeoCoordinate firstPointGeoCoordinate = firstPoint.Coordinate;
                var secondPoint = (PlannedRidePointGeometry)CurrentPointOnPlannedRide.Geometry;
                GeoCoordinate secondPointGeoCoordinate = secondPoint.Coordinate;

                var segment = PlannedRideFeatureCollection.CreateRouteSegmentFeature(
                    new List<GeoCoordinate> { firstPointGeoCoordinate, secondPointGeoCoordinate },
                    null,
                    false,
                    false,
                    "OffTrail");

                var routingResult = new RoutingResult
                {
                    Routes = new List<PlannedRideFeature> { segment }
                };

                PlannedRide.RouteSegmentPreview = new RouteSegmentPreview
                {
                    RouteSegments = new List<RoutingResult> { routingResult }
                };

                eventHub.Publish(new ShowInProgressPlannedRideMessage(PlannedRide));
            }

            // Runs even when no straight preview was drawn, because PreviewRoute makes its own
            // checks. It is skipped during ad hoc or control point adjustment.
            if (ridePlanningService.IsInAdhocAdjustmentMode is false && ridePlanningService.IsInControlPointAdjustmentMode is false)
            {
                await PreviewRoute();
            }
        }

        /// <summary>
        /// Sets DoneCommand and adds action buttons for the current SummaryViewType. Example: with
        /// 3 waypoints, waypointCount is 3, nextStopNumber is 4 and nextStopNumberText is "4"; with
        /// none, nextStopNumber is 1 and the text is null.
        /// </summary>
        private void Configure(bool? isFeatureInPlannedRide = null)
        {
            // An empty collection here lets every later Waypoints count run without a null check.
            if (PlannedRide.FeatureCollection is null)
            {
                PlannedRide.FeatureCollection = new PlannedRideFeatureCollection();
            }

            var waypointCount = PlannedRide.FeatureCollection.Waypoints.Count();
            var nextStopNumber = waypointCount + 1;
            string nextStopNumberText = PlannedRide.FeatureCollection.Waypoints.Count() > 0 ? (waypointCount + 1).ToString() : null;

            // Clears stop labels from a previous configuration; buttons are appended to the
            // existing collection.
            ResetConfigureProperties();

            if (SummaryViewType is RidePlanningSummaryViewType.Standard ||
                SummaryViewType is RidePlanningSummaryViewType.RideArea)
            {
                DoneCommand = DefaultDoneCommand();
                CreateDefaultSummaryButtons(nextStopNumberText, waypointCount);
            }
            else if (SummaryViewType is RidePlanningSummaryViewType.ControlPoint)
            {
                // For control points the stop number shown is the current waypoint count, e.g. "3"
                // with 3 waypoints.
                DoneCommand = CancelAdjustmentCommand;
                var controlPointStopNumber = waypointCount.ToString();

                // Edge case for when adding an additional control point to the start of a route.
                if (nextStopNumber > waypointCount &&
                    ridePlanningService.InProgressPlannedRide.FeatureCollection.First() == ridePlanningService.InProgressPlannedRide.FeatureCollection.Last())
                {
                    // Taken when the collection's first and last features are the same element.
                    controlPointStopNumber = "2";
                }

                // Without a value no control point buttons are added.
                if (isFeatureInPlannedRide.HasValue)
                {
                    if (isFeatureInPlannedRide.Value)
                    {
                        CheckGroundGuidanceStatus = false;
                        // If edit activated while a GG route is null and its an existing control point, set the check flag to false, this allows edit for simple route segments.
                        ButtonViewModels.AddRange(
                            DynamicButtonGenerator.GenerateRidePlanningExistingControlPointButtons(
                                AddControlPointCommand,
                                DeleteControlPointCommand,
                                ConvertToStopCommand,
                                controlPointStopNumber,
                                SelectedPlannedRideColor));
                    }
                    else
                    {
                        ButtonViewModels.AddRange(
                           DynamicButtonGenerator.GenerateRidePlanningNewControlPointButtons(
                               AddControlPointCommand,
                               ConvertToStopCommand,
                               controlPointStopNumber,
                               SelectedPlannedRideColor));
                    }
                }
            }
            else if (SummaryViewType is RidePlanningSummaryViewType.AdHoc)
            {
                DoneCommand = CancelAdjustmentCommand;
                // A ride area gets a set-location button labelled with the next stop number, e.g.
                // "1" on an empty ride, which also marks it as the starting button.
                if (ModelType is PlannedRideDrawerArguments.ModelTypes.RideArea)
                {
                    if (nextStopNumber == 1)
                    {
                        IsStartingButton = true;
                    }

                    ButtonViewModels.Add(
                        DynamicButtonGenerator.GetRidePlanningSetLocationButton(
                            AddFeature,
                            nextStopNumber.ToString(),
                            SelectedPlannedRideColor));
                }
                else
                {
                    // Other ad hoc points get a start button for the first stop, otherwise an add
                    // button showing the next number.
                    if (nextStopNumber == 1)
                    {
                        IsStartingButton = true;
                        ButtonViewModels.Add(DynamicButtonGenerator.GetRidePlanningStartButton(
                            AddFeature,
                            SelectedPlannedRideColor));
                    }
                    else
                    {
                        ButtonViewModels.Add(DynamicButtonGenerator.GetRidePlanningAddButton(
                            AddFeature,
                            nextStopNumberText,
                            SelectedPlannedRideColor));
                    }
                }
            }
        }

        /// <summary>
        /// The order matters: the occurrence indices must be filled before the add-button and
        /// delete-button choices, which both read StopInstanceOccurrences.
        /// </summary>
        private void CreateDefaultSummaryButtons(string nextStopNumberText, int waypointCount)
        {
            AssignLabels();
            AssignPointInstanceCount();
            IncludeAddOrStartButtonsIfRequired(nextStopNumberText);
            CreateDeleteButtonDisplays(waypointCount);
        }

        private void CreateDeleteButtonDisplays(int waypointCount)
        {
            // Last occurrence plus one when the point is on the ride, e.g. [1, 4] give "5";
            // otherwise the waypoint count.
            string nextDisplay = StopInstanceOccurrences is not null && StopInstanceOccurrences.Any()
                ? (StopInstanceOccurrences.Last() + 1).ToString()
                : waypointCount.ToString();

            // No occurrences means the point is not on the ride, so no delete button or stop
            // display is added.
            if (StopInstanceOccurrences.Count > 0)
            {
                ShowRideStopDisplay = true;

                // Two or more occurrences share one unlabelled delete button, which opens a choice
                // menu in ShowDeleteWaypointMenu.
                if (StopInstanceOccurrences.Count > 1)
                {
                    if (StopInstanceOccurrences.Count > 2)
                    {
                        HasMoreThanTwoStops = true;
                    }
                    else
                    {
                        // Example: occurrences [0, 3] show "1" and "4". More than two set
                        // HasMoreThanTwoStops and leave both texts empty.
                        StopNumberText = (StopInstanceOccurrences[0] + 1).ToString();
                        SecondStopNumberText = (StopInstanceOccurrences[1] + 1).ToString();
                    }

                    ButtonViewModels.Add(DynamicButtonGenerator.GetRidePlanningDeleteButton(
                        DeleteFeature,
                        string.Empty,
                        false,
                        SelectedPlannedRideColor));
                }
                else
                {
                    // A single occurrence, e.g. [2], gets a delete button labelled "3", and
                    // StopNumberText is also "3".
                    ButtonViewModels.Add(DynamicButtonGenerator.GetRidePlanningDeleteButton(
                        DeleteFeature,
                        nextDisplay,
                        true,
                        SelectedPlannedRideColor));

                    StopNumberText = (StopInstanceOccurrences[0] + 1).ToString();
                }
            }
        }

        /// <summary>
        /// Clears only the stop labels; StopInstanceOccurrences and the buttons are left as they
        /// are.
        /// </summary>
        private void ResetConfigureProperties()
        {
            ShowRideStopDisplay = false;
            HasMoreThanTwoStops = false;
            StopNumberText = default;
            SecondStopNumberText = default;
        }

        private void IncludeAddOrStartButtonsIfRequired(string currentStopNumberText)
        {
            // An empty ride gets a start button and IsStartingButton, so it stays usable while a
            // route is being computed.
            if (PlannedRide.FeatureCollection.Waypoints is null ||
                PlannedRide.FeatureCollection.Waypoints.Count() == 0)
            {
                IsStartingButton = true;
                ButtonViewModels.Add(DynamicButtonGenerator.GetRidePlanningStartButton(
                    AddFeature,
                    SelectedPlannedRideColor));
            }
            else if (StopInstanceOccurrences.Count is 0 ||
                     !(PlannedRide.FeatureCollection.Waypoints.Last().Equals(CurrentPointOnPlannedRide)))
            {
                // Skipped when the point already appears and is the ride's last waypoint, e.g.
                // when the final stop is tapped again.
                ButtonViewModels.Add(DynamicButtonGenerator.GetRidePlanningAddButton(
                    AddFeature,
                    currentStopNumberText,
                    SelectedPlannedRideColor));
            }
        }

        /// <summary>
        /// Requests a routed preview to the current point only when ground guidance is on, the ride
        /// has waypoints and the point is not on the last waypoint's coordinate.
        /// </summary>
        private async Task PreviewRoute()
        {
            if (await ridePlanningService.IsGroundGuidanceOn())
            {
                IEnumerable<PlannedRideFeature> waypoints = PlannedRide.FeatureCollection.Waypoints;
                if (CurrentPointOnPlannedRide is not null &&
                    waypoints is not null && waypoints.Any())
                {
                    if (!((PlannedRidePointGeometry)waypoints.Last().Geometry).Coordinate
                        .Equals(((PlannedRidePointGeometry)CurrentPointOnPlannedRide.Geometry).Coordinate))
                    {
                        // With both anchors set, the marker sits between them and two segments are
                        // routed, anchor1 to marker and marker to anchor2; otherwise a single
                        // segment runs from the last waypoint to the current point.
                        if (ridePlanningService.Anchor1Point is not null && ridePlanningService.Anchor2Point is not null)
                        {
                            segments = new List<Tuple<ILatLon, ILatLon>>
                            {
                                new Tuple<ILatLon, ILatLon>(((PlannedRidePointGeometry)ridePlanningService.Anchor1Point.Geometry).Coordinate, CurrentMarkerPosition),
                                new Tuple<ILatLon, ILatLon>(CurrentMarkerPosition, ((PlannedRidePointGeometry)ridePlanningService.Anchor2Point.Geometry).Coordinate)
                            };
                        }
                        else
                        {
                            segments = new List<Tuple<ILatLon, ILatLon>>
                            {
                                new Tuple<ILatLon, ILatLon>(((PlannedRidePointGeometry)waypoints.Last().Geometry).Coordinate, ((PlannedRidePointGeometry)CurrentPointOnPlannedRide.Geometry).Coordinate)
                            };
                        }

                        // A cancelled request is ignored and leaves the existing preview in place.
                        try
                        {
                            // Checked again because the routing state can change between
                            // navigation and this call.
                            if (await ridePlanningService.ShouldCallGroundGuidance())
                            {
                                IEnumerable<RoutingResult> results =
                                    await ridePlanningService.GetRouteFromGroundGuidance(segments);

                                // An empty or null result keeps the straight preview drawn
                                // earlier.
                                if (results is not null && results.Any())
                                {
                                    PlannedRide.RouteSegmentPreview = new RouteSegmentPreview
                                    {
                                        RouteSegments = results.ToList()
                                    };

                                    eventHub.Publish(new ShowInProgressPlannedRideMessage(PlannedRide));
                                }
                            }
                        }
                        catch (TaskCanceledException)
                        {
                            // Do Nothing.
                        }
                        catch (Exception)
                        {
                            // On any other failure the spinner is stopped and each requested pair
                            // is drawn as a straight "OffTrail" segment. The preview is flagged
                            // with HasError.
                            ridePlanningService.StopGroundGuidanceSpinnerAnimation();
                            var segmentCollection = new List<RoutingResult>();

                            foreach (var segment in segments)
                            {
                                segmentCollection.Add(new RoutingResult
                                {
                                    Routes = new List<PlannedRideFeature>
                                    {
                                        PlannedRideFeatureCollection.CreateRouteSegmentFeature(
                                            new List<GeoCoordinate>
                                            {
                                                new GeoCoordinate(segment.Item1),
                                                new GeoCoordinate(segment.Item2)
                                            },
                                            null,
                                            false,
                                            false,
                                            "OffTrail")
                                    }
                                });
                            }

                            if (PlannedRide is not null)
                            {
                                PlannedRide.RouteSegmentPreview = new RouteSegmentPreview
                                {
                                    HasError = true,
                                    RouteSegments = segmentCollection
                                };

                                eventHub.Publish(new ShowInProgressPlannedRideMessage(PlannedRide));
                            }
                        }
                    }
                }
            }
        }

        private bool WaypointsExist => PlannedRide.FeatureCollection.Waypoints.Any();

        /// <summary>
        /// Builds the current point from the original model; point of interest, waypoint and dealer
        /// models are cloned before being stored in Model.
        /// </summary>
        private async Task AssignPropertiesFromOriginalModel(PlannedRideDrawerArguments arguments)
        {
            if (ModelType is PlannedRideDrawerArguments.ModelTypes.PointOfInterest)
            {
                var poi = (PointOfInterest)arguments.Model;
                ridePlanningService.CurrentPointOnPlannedRide = poi.ToPlannedRideFeature();
                Model = poi.Clone();
            }
            else if (ModelType is PlannedRideDrawerArguments.ModelTypes.Waypoint)
            {
                var waypoint = (Waypoint)arguments.Model;
                ridePlanningService.CurrentPointOnPlannedRide = waypoint.ToPlannedRideFeature();
                Model = waypoint.Clone();
            }
            else if (ModelType is PlannedRideDrawerArguments.ModelTypes.Dealer)
            {
                // With an Id and a DealerRepository, the dealer is loaded fresh by Id; otherwise
                // the passed model is cast and used.
                Dealer dealer = !string.IsNullOrEmpty(arguments.Id)
                                && dealerRepository is DealerRepository dealers
                    ? await dealers.GetById(arguments.Id.ToString())
                    : (Dealer)arguments.Model;
                ridePlanningService.CurrentPointOnPlannedRide = dealer.ToPlannedRideFeature();
                Model = dealer.Clone();
            }
            else if (ModelType is PlannedRideDrawerArguments.ModelTypes.RideArea)
            {
                // Ride area models are stored without cloning. A point is created only for a
                // TrailSystem or a NamedAdhocLocation; any other model leaves it null.
                SummaryViewType = arguments.SummaryViewType;
                Model = arguments.Model;
                if (arguments.Model is TrailSystem trailSystem)
                {
                    ridePlanningService.CurrentPointOnPlannedRide = trailSystem.ToPlannedRideFeature();
                }
                else if (arguments.Model is NamedAdhocLocation namedLocation)
                {
                    ridePlanningService.CurrentPointOnPlannedRide = namedLocation.ToPlannedRideFeature();
                }
            }
            else if (ModelType is PlannedRideDrawerArguments.ModelTypes.AdHoc)
            {
                SummaryViewType = arguments.SummaryViewType;
                // Without a Position no point is created, so CurrentPointOnPlannedRide stays null.
                if (arguments.Position is not null)
                {
                    if (SummaryViewType is RidePlanningSummaryViewType.AdHoc)
                    {
                        // The coordinate label, e.g. "45.12346, -93.50000", is used unless the
                        // model has a non-empty name.
                        string labelName = GetPositionName(arguments.Position);
                        if (arguments.Model is ModelBase { Name.Length: > 0 } modelBase)
                        {
                            labelName = modelBase.Name;
                        }

                        ridePlanningService.CurrentPointOnPlannedRide = PlannedRideFeatureCollection.CreateStopFeature(
                            new GeoCoordinate(arguments.Position),
                            null,
                            name: labelName,
                            originalType: "adhocWaypoint");
                    }
                    else if (SummaryViewType is RidePlanningSummaryViewType.ControlPoint)
                    {
                        // Control points are created as via points without a name.
                        ridePlanningService.CurrentPointOnPlannedRide = PlannedRideFeatureCollection.CreateViapointFeature(
                            new GeoCoordinate(arguments.Position),
                            null);
                    }
                }
            }
        }

        /// <summary>
        /// Reuses the given feature and stores a clone of the model. Dealer, point of interest and
        /// waypoint models may be null; other model types leave Model as it was.
        /// </summary>
        private void AssignPropertiesFromPlannedFeature(PlannedRideDrawerArguments parameter)
        {
            ridePlanningService.CurrentPointOnPlannedRide = parameter.PlannedRideFeature;

            if (ModelType is PlannedRideDrawerArguments.ModelTypes.Dealer)
            {
                Model = ((Dealer)parameter.Model)?.Clone();
            }
            else if (ModelType is PlannedRideDrawerArguments.ModelTypes.PointOfInterest)
            {
                Model = ((PointOfInterest)parameter.Model)?.Clone();
            }
            else if (ModelType is PlannedRideDrawerArguments.ModelTypes.Waypoint)
            {
                Model = ((Waypoint)parameter.Model)?.Clone();
            }
            else if (ModelType is PlannedRideDrawerArguments.ModelTypes.PublicWaypoint)
            {
                // No null-conditional here, so a null PublicWaypoint model throws.
                Model = ((PublicWaypoint)parameter.Model).Clone();
            }
        }

        private void AddStopToInProgressPlannedRide()
        {
            // A ride area on the ride area summary hands off to the ad hoc drawer at the trail
            // system's point instead of adding a stop.
            if (ModelType is PlannedRideDrawerArguments.ModelTypes.RideArea &&
                SummaryViewType is RidePlanningSummaryViewType.RideArea)
            {
                eventHub.Publish(
                    new ShowRidePlanningAdhocDrawerMessage(
                        ((PlannedRidePointGeometry)CurrentPointOnPlannedRide.Geometry).Coordinate,
                        (TrailSystem)Model));
            }
            else
            {
                // Flattens every previewed route into one sequence; it is null when no preview
                // exists.
                IEnumerable<PlannedRideFeature> routeFeatures =
                    PlannedRide.RouteSegmentPreview?.RouteSegments.SelectMany(a => a.Routes);

                ridePlanningService.AddStopToPlannedRide(CurrentPointOnPlannedRide, routeFeatures);
                // The drawer closes right after the stop is added.
                CloseDrawerCommand.Execute(null);
            }
        }

        private void BeginEdit()
        {
            // Stays true until FinishEdit handles the edit message.
            SetAsCurrentModal = true;
            var activateEditMessage = new EditMapEntityMessage<PlannedRideFeature>(CurrentPointOnPlannedRide);
            eventHub.Publish(activateEditMessage);
        }

        /// <summary>
        /// Several occurrences open an action sheet to choose which one to delete; otherwise the
        /// tapped button's stop number is deleted directly.
        /// </summary>
        private async Task ShowDeleteWaypointMenu(object selectedPoint)
        {
            int occurrence;
            if (PlannedRide.FeatureCollection.Waypoints.Count() > 1 && StopInstanceOccurrences.Count > 1)
            {
                occurrence = 0;
                var config = new ActionSheetConfig();
                foreach (int waypointItem in StopInstanceOccurrences)
                {
                    occurrence++;
                    // Copied so each callback captures its own ordinal. Example: occurrences [0,
                    // 3] give entries "… 1" with ordinal 1 and "… 4" with ordinal 2.
                    int currentOccCallback = occurrence;
                    config.Add($"{StringResources.RidePlanningDeleteStop} {waypointItem + 1}", async () =>
                    {
                        await DeleteWaypoint(waypointItem, currentOccCallback);
                    });
                }

                // Cancel carries no action, so choosing it changes nothing.
                config.Add(StringResources.ActionSheetCancel, null);
                DialogService.ActionSheet(config);
            }
            else
            {
                // The button text is a 1-based stop number; "3" gives index 2.
                var waypointFeatureIndex = Convert.ToInt32((selectedPoint as RidePlanningButtonViewModel).StopNumberText) - 1;
                await DeleteWaypoint(waypointFeatureIndex);
            }
        }

        private async Task DeleteWaypoint(int featureIndex, int occurrence = 1)
        {
            // ElementAtOrDefault yields null for an index outside the list, e.g. -1.
            PlannedRideFeature pointFeature = PlannedRide.FeatureCollection.Waypoints.ElementAtOrDefault(featureIndex);

            if (await DialogService.ConfirmAsync(
                string.Empty,
                StringResources.GeofenceEditPageModelConfirmDeleteTitle,
                StringResources.OkString,
                StringResources.CancelText))
            {
                await ridePlanningService.DeleteWaypoint(pointFeature, occurrence);
            }

            // The drawer closes whether or not the user confirmed.
            CloseDrawerCommand.Execute(null);
        }

        /// <summary>
        /// Hides the waypoint location marker on the map.
        /// </summary>
        private void HideControlPointMarkerIcon()
        {
            eventHub.Publish(new SetLocationMarkerMessage(
                SetLocationMarkerType.WaypointMarker,
                SetLocationMarkerMessageType.Hide));
        }

        /// <summary>
        /// "N5" prints five decimals with the current culture's separators; in an English culture
        /// 45.123456 and -93.5 give "45.12346, -93.50000".
        /// </summary>
        private static string GetPositionName(ILatLon waypointPosition)
        {
            return string.Format("{0:N5}, {1:N5}", waypointPosition.Latitude, waypointPosition.Longitude);
        }

        /// <summary>
        /// With DoneCommand null, CleanUpDrawer does nothing, and retainValues keeps the
        /// subscriptions while the follow-on flow runs.
        /// </summary>
        private void PauseExitSequence()
        {
            DoneCommand = null;
            retainValues = true;
        }

        /// <summary>
        /// Ends a paused or adjustment flow: pending routing is cancelled, both adjustment modes
        /// are cleared and the marker is hidden.
        /// </summary>
        private void ContinueExitSequence()
        {
            ridePlanningService.CancelPendingRoutingRequests();
            ridePlanningService.IsInControlPointAdjustmentMode = false;
            ridePlanningService.IsInAdhocAdjustmentMode = false;
            // Cleared before CleanUp so that UnsubscribeFromMessages really unsubscribes.
            retainValues = false;
            HideControlPointMarkerIcon();
            CleanUp();
        }

        /// <summary>
        /// Default done command for standard and ride area views; it does nothing while an exit is
        /// paused.
        /// </summary>
        private CommandEx DefaultDoneCommand()
        {
            return new CommandEx(
                () =>
                {
                    if (!retainValues)
                    {
                        CleanUp();
                    }
                });
        }

        /// <summary>
        /// Re-checks CanExecute on the commands the buttons hold, since those instances are not
        /// replaced when the properties notify.
        /// </summary>
        private void UpdateButtonState()
        {
            if (ButtonViewModels is not null)
            {
                foreach (RidePlanningButtonViewModel viewModel in ButtonViewModels)
                {
                    // Delete buttons are skipped.
                    if (!viewModel.IsDelete)
                    {
                        viewModel.Command.ChangeCanExecute();
                    }
                }
            }
        }

        // This function is to handle edgecase when planning a ride after changing the color when editing an existing ride.
        private void UpdateRideStopColor(Xamarin.Forms.Color entityColor)
        {
            // The stored color and the StopColor of each existing button are updated together.
            SelectedPlannedRideColor = entityColor;

            if (ButtonViewModels is not null)
            {
                foreach (RidePlanningButtonViewModel viewModel in ButtonViewModels)
                {
                    viewModel.StopColor = entityColor;
                }
            }
        }

        /// <summary>
        /// Clears the route preview, drops subscriptions and clears service state.
        /// </summary>
        private void CleanUp()
        {
            ridePlanningService.ClearRouteSegmentPreview();
            // Runs before retainValues is reset, so a flag that is still true keeps the
            // subscriptions while the flag and the service state are cleared.
            UnsubscribeFromMessages();
            retainValues = false;
            ridePlanningService.CleanUp();
        }
    }
}
