/*
 * Runs the ride-planning map screen: it builds one MapViewModel from a fixed, ordered plugin list
 * and shares that list with the ride-planning map controller and the drawer handler. The ride
 * being planned lives in ridePlanningService. This class mirrors it into bindable state (stop
 * list, total distance, name, colour), and PopulatePlannedRideStops rebuilds that state whenever
 * the service swaps the ride, an UpdateRouteDetailPanelMessage arrives or Complete runs.
 * OnNavigatingTo and OnAppearing switch on satellite tiles, event handlers and event-hub
 * subscriptions, while OnDisappearing tears them down only after the service has left planning
 * mode. Save, Discard and Delete share the AreContinueCommandsEnabled flag, which is switched off
 * while a save or discard is in flight.
 */
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.Parameters;
using DalleVik.Portable.Models.V2;
using PlannedRide = DalleVik.Portable.Models.V2.PlannedRide;
using DalleVik.Portable.PageModels.MapTab.TopDrawerViewModel;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Map;
using DalleVik.Portable.Services.V2;
using IPlannedRideService = DalleVik.Portable.Services.V2.IPlannedRideService;
using Splat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

// ReSharper disable UseStringInterpolation

namespace DalleVik.Portable.PageModels
{
    public class RidePlanningMapPageModel : PageModelBase
    {
        private readonly IEventHub eventHub;
        private readonly IRoutingServiceClient routingServiceClient;
        private readonly IUserDialogs dialogService;
        /// <summary>
        /// Token from eventHub.Subscribe; null means not subscribed, and SubscribeToMessages and
        /// UnsubscribeFromMessages use that null check as the subscription state.
        /// </summary>
        private object networkChangedMessageToken;
        private readonly ScaleBarMapPlugin scaleBarMapPlugin;
        private readonly FollowModeMapPlugin followModeMapPlugin;
        private readonly PlannedRideMapPlugin plannedRideMapPlugin;
        private readonly INavigationService navigationService;
        private readonly IRidePlanningService ridePlanningService;
        private readonly INetworkConnectivityService networkConnectivityService;
        private readonly IConfigurationService configService;
        private readonly IFeatureService featureService;
        private readonly IPlannedRideService plannedRideService;
        private readonly ITrailVisibilityService trailVisibilityService;
        private readonly TrailVisibilityMapPlugin trailVisibilityMapPlugin;
        private readonly SatelliteSwitchableMapStylePlugin satelliteMapStylePlugin;
        private readonly IMainMapController mapController;
        private readonly IRidePlanningMapController ridePlanningMapController;
        private readonly IActiveAlertStateService activeAlertStateService;
        private readonly IThreadInvocationHelper threadHelper;
        /// <summary>
        /// This token and the four below follow the same rule as networkChangedMessageToken:
        /// non-null only while the matching event-hub subscription is live.
        /// </summary>
        private object configRepoUpdatedMessage;
        private object closeDrawerToken;
        private object navigateToMapItemDetailMessageToken;
        private object addControlPointMessageToken;
        private object routeDetailsPanelToken;
        /// <summary>
        /// The same list instance is handed to ridePlanningMapController, and every entry gets
        /// CleanUp in OnDisappearing, so a plugin added here takes part in both.
        /// </summary>
        private List<MapPlugin> mapPlugins;
        /// <summary>
        /// Set by ShowProgressDialog and cleared only by HideProgressDialog when the dialog is
        /// still showing.
        /// </summary>
        private IProgressDialog progressDialog;
        private MapViewModel mapViewModel;
        private MapDrawerHandler mapDrawerHandler;
        /// <summary>
        /// Vertical offset for the compass, set by CheckConnectivityAndSnappingCapability to the
        /// alert banner height or 0.
        /// </summary>
        private double compassY;
        private bool isSnapToTrailEnabled;
        private bool isSnapToRidesEnabled;
        private bool isRouteDetailsPanelVisible;
        private bool isMessageBoxVisible;
        private bool isHelpIconVisible;
        private bool snapActionsToBottom;
        /// <summary>
        /// Null means no colour has been picked; PopulatePlannedRideStops then falls back to
        /// ColorPalette.PrimaryAppColor.
        /// </summary>
        private EntityColor? selectedPlannedRideColor;
        private bool activeAlertBannerIsVisible;
        private double activeAlertBannerViewHeight;
        /// <summary>
        /// Raised from PlannedRide_PropertyChanged on the main thread with the ride's new name.
        /// </summary>
        public delegate void OnPlannedRideNameChangedEventHandler(string plannedRideName);
        public event OnPlannedRideNameChangedEventHandler OnPlannedRideNameChanged;

        /// <summary>
        /// Each command property below builds a new CommandEx whose can-execute reads this flag, so
        /// the setter raises change notices for all four commands to make bindings fetch instances
        /// that see the new value.
        /// </summary>
        private bool AreContinueCommandsEnabled
        {
            get
            {
                return areContinueCommandsEnabled;
            }
            set
            {
                if (areContinueCommandsEnabled == value)
                    return;
                areContinueCommandsEnabled = value;
                RaisePropertyChanged(nameof(SaveCommand));
                RaisePropertyChanged(nameof(DeleteCommand));
                RaisePropertyChanged(nameof(CompleteCommand));
                RaisePropertyChanged(nameof(DoneCommand));
                RaisePropertyChanged(nameof(AreContinueCommandsEnabled));
            }
        }

        /// <summary>
        /// Starts true, so Save, Delete and Done can run until Save or DiscardAndClose switches
        /// them off.
        /// </summary>
        private bool areContinueCommandsEnabled = true;
        /// <summary>
        /// Every plugin the map can show comes in here, but only the few used again later are kept
        /// as fields; the rest live only inside mapPlugins and MapViewModel.
        /// </summary>
        public RidePlanningMapPageModel(
            MapStylePlugin mapStylePlugin,
            FirstViewReadOnlyMapPlugin firstViewReadOnlyMapPlugin,
            SatelliteSwitchableMapStylePlugin satelliteMapStylePlugin,
            PlaceMapPlugin placeMapPlugin,
            TrackedRideMapPlugin trackedRideMapPlugin,
            WaypointMapPlugin waypointMapPlugin,
            PlannedRideMapPlugin plannedRideMapPlugin,
            PageModels.MapTab.MapPlugins.CollectionMapPlugin collectionMapPlugin,
            PageModels.MapTab.MapPlugins.EventMapPlugin eventMapPlugin,
            WeatherRadarOverlayPlugin weatherRadarOverlayPlugin,
            SnowDepthOverlayPlugin snowDepthOverlayPlugin,
            RidingConditionsMapPlugin ridingConditionsMapPlugin,
            ParcelMapPlugin parcelMapPlugin,
            PublicWaypointMapPlugin publicWaypointsMapPlugin,
            VehicleMapPlugin vehicleMapPlugin,
            PageModels.MapTab.MapPlugins.SearchOnMapPlugin searchOnMapPlugin,
            ScaleBarMapPlugin scaleBarMapPlugin,
            FollowModeMapPlugin followModeMapPlugin,
            SponsorMapPlugin sponsorMapPlugin,
            UserLocationMapPlugin userLocationMapPlugin,
            RideAreaMapPlugin rideAreaMapPlugin,
            DealerMapPlugin dealerMapPlugin,
            PageModels.MapTab.MapPlugins.ExternalShareMapPlugin externalShareMapPlugin,
            DrawerMapPlugin drawerMapPlugin,
            PageModels.MapTab.MapPlugins.ActivityFeedItemMapPlugin activityFeedItemMapPlugin,
            TrailVisibilityMapPlugin trailVisibilityMapPlugin,
            TrailOpacityMapPlugin trailOpacityMapPlugin,
            PopularityHeatMapPlugin popularityHeatMapPlugin,
            GeofenceMapPlugin geofenceMapPlugin,
            PageModels.MapTab.MapPlugins.GasMapPlugin gasMapPlugin,
            INavigationService navigationService,
            IRidePlanningService ridePlanningService,
            INetworkConnectivityService networkConnectivityService,
            IConfigurationService configService,
            IUserDialogs dialogService,
            IFeatureService featureService,
            IEventHub eventHub,
            IRoutingServiceClient routingServiceClient,
            MapDrawerHandler mapDrawerHandler,
            IPlannedRideService plannedRideService,
            ITrailVisibilityService trailVisibilityService,
            IMainMapController mapController,
            IRidePlanningMapController ridePlanningMapController,
            IActiveAlertStateService activeAlertStateService,
            IThreadInvocationHelper threadHelper)
        {
            this.scaleBarMapPlugin = scaleBarMapPlugin;
            this.followModeMapPlugin = followModeMapPlugin;
            this.plannedRideMapPlugin = plannedRideMapPlugin;
            this.navigationService = navigationService;
            this.ridePlanningService = ridePlanningService;
            this.networkConnectivityService = networkConnectivityService;
            this.configService = configService;
            this.eventHub = eventHub;
            this.routingServiceClient = routingServiceClient;
            this.dialogService = dialogService;
            this.featureService = featureService;
            this.plannedRideService = plannedRideService;
            this.trailVisibilityService = trailVisibilityService;
            this.mapController = mapController;
            this.ridePlanningMapController = ridePlanningMapController;
            this.activeAlertStateService = activeAlertStateService;
            this.threadHelper = threadHelper;
            this.trailVisibilityMapPlugin = trailVisibilityMapPlugin;
            this.satelliteMapStylePlugin = satelliteMapStylePlugin;
            this.MapDrawerHandler = mapDrawerHandler;
            // ScaleBarViewModel reads straight from the plugin, so the plugin needs its view model
            // before the page is bound.
            scaleBarMapPlugin.ViewModel = new ScaleBarViewModel();

            // MapViewModel and the controller receive the plugins in exactly this order.
            this.mapPlugins = new List<MapPlugin>
            {
                trailVisibilityMapPlugin,
                trailOpacityMapPlugin,
                popularityHeatMapPlugin,
                ridingConditionsMapPlugin,
                satelliteMapStylePlugin,
                weatherRadarOverlayPlugin,
                snowDepthOverlayPlugin,
                trackedRideMapPlugin,
                plannedRideMapPlugin,
                waypointMapPlugin,
                geofenceMapPlugin,
                rideAreaMapPlugin,
                publicWaypointsMapPlugin,
                placeMapPlugin,
                dealerMapPlugin,
                mapStylePlugin,
                scaleBarMapPlugin,
                firstViewReadOnlyMapPlugin,
                followModeMapPlugin,
                searchOnMapPlugin,
                externalShareMapPlugin,
                collectionMapPlugin,
                eventMapPlugin,
                sponsorMapPlugin,
                activityFeedItemMapPlugin,
                userLocationMapPlugin,
                drawerMapPlugin
            };

            // The gas plugin is appended last, and only when the feature switch is on when the
            // page model is built.
            if (featureService.IsMapGasSwitchEnabled())
            {
                mapPlugins.Add(gasMapPlugin);
            }

            // Rotation is allowed and tilt is not; the plugin array is a snapshot of mapPlugins at
            // this point.
            MapViewModel = new MapViewModel(threadHelper, mapPlugins.ToArray(), true)
            {
                RotationEnabled = true,
                TiltEnabled = false
            };

            // The controller gets the list itself, including the gas plugin if one was added.
            ridePlanningMapController.MapPlugins = mapPlugins;
            // The drawer handler needs the map view model for its pan and zoom calls, so it is
            // assigned after MapViewModel exists.
            this.MapDrawerHandler.MapViewModel = MapViewModel;
        }

        public MapViewModel MapViewModel
        {
            get
            {
                return mapViewModel;
            }
            set
            {
                // Skips the notification when the same instance is assigned again.
                if (object.Equals(mapViewModel, value))
                    return;
                mapViewModel = value;
                RaisePropertyChanged(nameof(MapViewModel));
            }
        }

        public MapDrawerHandler MapDrawerHandler
        {
            get
            {
                return mapDrawerHandler;
            }
            private set
            {
                if (object.Equals(mapDrawerHandler, value))
                    return;
                mapDrawerHandler = value;
                RaisePropertyChanged(nameof(MapDrawerHandler));
            }
        }

        /// <summary>
        /// Not cached: every access re-reads the service's in-progress ride, so code that must keep
        /// one ride across LeaveRidePlanningMode has to capture the reference first.
        /// </summary>
        public PlannedRide PlannedRide => ridePlanningService.InProgressPlannedRide;
        public string PlannedRideName
        {
            get
            {
                // Dereferences PlannedRide directly, so the service must already hold an
                // in-progress ride when this is read.
                return PlannedRide.Name;
            }
            set
            {
                // Ordinal comparison; an unchanged name writes nothing and raises nothing.
                if (string.Equals(PlannedRideName, value, StringComparison.Ordinal))
                    return;

                // Writes straight into the model rather than a local copy.
                PlannedRide.Name = value;
                RaisePropertyChanged();
            }
        }

        public ScaleBarViewModel ScaleBarViewModel => scaleBarMapPlugin.ViewModel;

        public double CompassY
        {
            get
            {
                return compassY;
            }
            set
            {
                if (compassY == value)
                    return;
                compassY = value;
                RaisePropertyChanged(nameof(CompassY));
            }
        }

        /// <summary>
        /// Read from the current configuration; false when no configuration is loaded. No change
        /// notice is raised for it.
        /// </summary>
        public bool SnappingEnabled => GetSnapTrailSetting();

        /// <summary>
        /// Filled asynchronously from the service in OnAppearing and again after a configuration
        /// repository update.
        /// </summary>
        public bool IsSnapToTrailEnabled
        {
            get
            {
                return isSnapToTrailEnabled;
            }
            set
            {
                if (isSnapToTrailEnabled == value)
                    return;
                isSnapToTrailEnabled = value;
                RaisePropertyChanged(nameof(IsSnapToTrailEnabled));
            }
        }
        public bool IsSnapToRidesEnabled
        {
            get
            {
                return isSnapToRidesEnabled;
            }
            set
            {
                if (isSnapToRidesEnabled == value)
                    return;
                isSnapToRidesEnabled = value;
                RaisePropertyChanged(nameof(IsSnapToRidesEnabled));
            }
        }

        public bool IsRouteDetailsPanelVisible
        {
            get
            {
                return isRouteDetailsPanelVisible;
            }
            set
            {
                if (isRouteDetailsPanelVisible == value)
                    return;
                isRouteDetailsPanelVisible = value;
                RaisePropertyChanged(nameof(IsRouteDetailsPanelVisible));
            }
        }

        /// <summary>
        /// Also raises CompleteCommand so the bound command is rebuilt when the help box opens or
        /// closes.
        /// </summary>
        public bool IsMessageBoxVisible
        {
            get
            {
                return isMessageBoxVisible;
            }
            set
            {
                if (isMessageBoxVisible == value)
                    return;
                isMessageBoxVisible = value;
                RaisePropertyChanged(nameof(CompleteCommand));
                RaisePropertyChanged(nameof(IsMessageBoxVisible));
            }
        }

        /// <summary>
        /// Pass-through to the service; RidePlanningService_PropertyChanged raises the notice for
        /// this and IsButtonVisible.
        /// </summary>
        public string MessageBoxText => ridePlanningService.HelpMessageText;
        public bool IsButtonVisible => ridePlanningService.IsHelpMessageBoxOkayButtonVisible;

        public bool IsHelpIconVisible
        {
            get
            {
                return isHelpIconVisible;
            }
            set
            {
                if (isHelpIconVisible == value)
                    return;
                isHelpIconVisible = value;
                RaisePropertyChanged(nameof(IsHelpIconVisible));
            }
        }

        /// <summary>
        /// Changing this first pushes the value onto every existing stop's delete icon, then
        /// notifies; stops built later in PopulatePlannedRideStops receive the same value.
        /// </summary>
        public bool SnapActionsToBottom
        {
            get
            {
                return snapActionsToBottom;
            }
            set
            {
                if (snapActionsToBottom == value)
                    return;
                snapActionsToBottom = value;
                RaisePropertyChanged(nameof(CompleteCommand));
                OnSnapActionsToBottomChanged();
                RaisePropertyChanged(nameof(SnapActionsToBottom));
            }
        }

        /// <summary>
        /// Compares through nullable equality, so null to null or the same colour is a no-op; it
        /// also raises CompleteCommand.
        /// </summary>
        public EntityColor? SelectedPlannedRideColor
        {
            get
            {
                return selectedPlannedRideColor;
            }
            set
            {
                if (SelectedPlannedRideColor == value)
                    return;
                selectedPlannedRideColor = value;
                RaisePropertyChanged(nameof(CompleteCommand));
                RaisePropertyChanged(nameof(SelectedPlannedRideColor));
            }
        }

        /// <summary>
        /// Together with ActiveAlertBannerViewHeight this decides CompassY, but only when
        /// CheckConnectivityAndSnappingCapability runs.
        /// </summary>
        public bool ActiveAlertBannerIsVisible
        {
            get
            {
                return activeAlertBannerIsVisible;
            }
            set
            {
                if (activeAlertBannerIsVisible == value)
                    return;
                activeAlertBannerIsVisible = value;
                RaisePropertyChanged(nameof(ActiveAlertBannerIsVisible));
            }
        }

        public double ActiveAlertBannerViewHeight
        {
            get
            {
                return activeAlertBannerViewHeight;
            }
            set
            {
                if (activeAlertBannerViewHeight == value)
                    return;
                activeAlertBannerViewHeight = value;
                RaisePropertyChanged(nameof(ActiveAlertBannerViewHeight));
            }
        }


        /// <summary>
        /// Keeps each stop's delete icon in step with SnapActionsToBottom; returns early when
        /// RouteStops is null.
        /// </summary>
        public void OnSnapActionsToBottomChanged()
        {
            if (RouteStops == null)
                return;

            foreach (RouteStopViewModel stop in RouteStops)
            {
                stop.IsDeleteIconVisible = SnapActionsToBottom;
            }
        }

        /// <summary>
        /// Already formatted with units by PopulatePlannedRideStops; empty until the first rebuild.
        /// </summary>
        private string routeDistance = string.Empty;
        public string RouteDistance
        {
            get
            {
                return routeDistance;
            }
            set
            {
                if (String.Equals(routeDistance, value, StringComparison.Ordinal))
                    return;
                routeDistance = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Replaced as a whole by PopulatePlannedRideStops, while the drag handlers reorder and
        /// flag items inside the current instance.
        /// </summary>
        private ObservableCollection<RouteStopViewModel> routeStops = new ObservableCollection<RouteStopViewModel>();
        public ObservableCollection<RouteStopViewModel> RouteStops
        {
            get
            {
                return routeStops;
            }
            set
            {
                if (object.Equals(RouteStops, value))
                    return;
                routeStops = value;
                // The drag command names are raised with the collection so the list's drag
                // bindings pick up fresh command instances alongside the new items.
                RaisePropertyChanged("ItemDragged");
                RaisePropertyChanged("ItemDragLeave");
                RaisePropertyChanged("ItemDraggedOver");
                RaisePropertyChanged(nameof(RouteStops));
            }
        }

        private string searchText = string.Empty;
        public string SearchText
        {
            get
            {
                return searchText;
            }
            set
            {
                if (string.Equals(searchText, value, StringComparison.Ordinal))
                    return;
                searchText = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Sent to the search page and taken back from it in OnNavigatingBackTo, so earlier results
        /// survive the round trip.
        /// </summary>
        private List<SearchResult> searchResults = new List<SearchResult>();
        public List<SearchResult> SearchResults
        {
            get
            {
                return searchResults;
            }
            set
            {
                if (object.Equals(SearchResults, value))
                    return;
                searchResults = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Set by the route list's selection binding; DoStopSelectionChangedCommand reads it and
        /// then clears it.
        /// </summary>
        private RouteStopViewModel selectedStop;
        public RouteStopViewModel SelectedStop
        {
            get
            {
                return selectedStop;
            }
            set
            {
                if (object.Equals(selectedStop, value))
                    return;
                selectedStop = value;
                RaisePropertyChanged();
            }
        }
        public CommandEx SearchCommand => new CommandEx(DoSearchCommand);
        /// <summary>
        /// Passes the current text, the previous results and the current map centre; the search
        /// page's answer comes back as SearchV2EventArgs in OnNavigatingBackTo.
        /// </summary>
        private async Task DoSearchCommand()
        {
            var args = new SearchV2EventArgs
            {
                SearchText = SearchText,
                SearchResults = SearchResults,
                CurrentMapCenter = MapViewModel.CurrentCamera.Center
            };
            await navigationService.NavigateToModal<SearchV2PageModel>(args);
        }
        public CommandEx StopSelectionChangedCommand => new CommandEx(DoStopSelectionChangedCommand);
        /// <summary>
        /// Takes the selected stop, clears the selection so the same stop can be tapped again, then
        /// opens the ride-planning drawer for it. A call with nothing selected returns at the first
        /// check.
        /// </summary>
        public async Task DoStopSelectionChangedCommand()
        {
            if (SelectedStop == null)
                return;

            var stop = SelectedStop;
            SelectedStop = null;

            // The cast expects the stop's waypoint to carry PlannedRideFeatureWaypointProperties;
            // any other type throws InvalidCastException.
            var properties = (PlannedRideFeatureWaypointProperties)stop.CurrentWaypoint.Properties;

            ModelWithLocation model = null;

            // Get the model (ex. Trail, Hotel)
            if (!string.IsNullOrEmpty(properties.OriginalId))
            {
                // Only stops that came from an existing item have an OriginalId; for a plain map
                // point the drawer is opened with a null Model.
                model = await ridePlanningService.LoadModelForStop(properties.OriginalId, properties.OriginalType);
            }

            var modelArgs = new PlannedRideDrawerArguments()
            {
                PlannedRideFeature = stop.CurrentWaypoint,
                Model = model
            };

            // The stop's geometry is expected to be a point so its coordinate can be used for
            // panning.
            var waypoint = (PlannedRidePointGeometry)stop.CurrentWaypoint.Geometry;

            // This centers the selected point on the screen so that the Route Details drawer doesn't cover it.
            MapDrawerHandler.ShowDrawerAndPanZoomMap(typeof(RidePlanningDrawerViewModel), modelArgs, false, waypoint.Coordinate);
        }

        public CommandEx ItemDragged => new CommandEx(DoItemDragged);
        /// <summary>
        /// For RoutePanel ListView ItemDragged
        /// </summary>
        public void DoItemDragged(object stop)
        {
            if (stop != null)
            {
                foreach (RouteStopViewModel routeStop in RouteStops)
                {
                    if (routeStop == stop)
                    {
                        routeStop.IsBeingDragged = true;
                    }
                }
            }
        }

        public CommandEx ItemDragLeave => new CommandEx(DoItemDragLeave);

        /// <summary>
        /// Clears the drag-over highlight on every stop, not only the one being left, whenever a
        /// non-null stop is passed.
        /// </summary>
        public void DoItemDragLeave(object stop)
        {
            if (stop != null)
            {
                foreach (RouteStopViewModel routeStop in RouteStops)
                {
                    routeStop.IsBeingDraggedOver = false;
                }
            }
        }

        public CommandEx ItemDraggedOver => new CommandEx(DoItemDraggedOver);

        /// <summary>
        /// Highlights the hovered stop only while some stop is flagged IsBeingDragged and the
        /// hovered stop is not that stop.
        /// </summary>
        public void DoItemDraggedOver(object stop)
        {
            if (stop != null)
            {
                var draggedItem = RouteStops.FirstOrDefault(i => i.IsBeingDragged);

                if (draggedItem == null)
                    return;

                foreach (RouteStopViewModel routeStop in RouteStops)
                {
                    if (stop == routeStop && routeStop != draggedItem)
                    {
                        routeStop.IsBeingDraggedOver = true;
                    }
                }
            }
        }

        public CommandEx ItemDropped => new CommandEx(DoItemDropped);

        /// <summary>
        /// Reorders the list locally, renumbers it and then tells the service. For example, with
        /// stops A B C D and D dropped on B, index is 3 and newIndex is 1; Move gives A D B C, the
        /// numbers become 1 to 4, and ChangeStopIndex(3, 1) follows. Drops with no dragged stop, a
        /// non-stop target or the stop onto itself return early.
        /// </summary>
        public async Task DoItemDropped(object stop)
        {
            if (stop != null)
            {
                var draggedItem = RouteStops.FirstOrDefault(i => i.IsBeingDragged);
                var endingStop = stop as RouteStopViewModel;

                if (draggedItem == null || endingStop == null || draggedItem == endingStop)
                    return;

                var index = RouteStops.IndexOf(draggedItem);
                var newIndex = RouteStops.IndexOf(endingStop);

                // ObservableCollection.Move takes the item out at index and puts it in at
                // newIndex, raising a single Move change for the list view.
                RouteStops.Move(index, newIndex);
                draggedItem.IsBeingDragged = false;
                endingStop.IsBeingDraggedOver = false;

                // renumber the stops so that per the design the stops are numbered 1..n
                var stopNumber = 1;
                foreach (var rideStops in RouteStops)
                {
                    rideStops.StopNumber = stopNumber++;
                }

                // The list is already reordered before this await, so the UI shows the new order
                // even while the service call is pending.
                await ridePlanningService.ChangeStopIndex(index, newIndex);
            }
        }

        /// <summary>
        /// Handlers are detached before being attached so repeated appearances never register them
        /// twice.
        /// </summary>
        public override Task OnAppearing()
        {
            SubscribeToMessages();

            ridePlanningService.PropertyChanged -= RidePlanningService_PropertyChanged;
            ridePlanningService.PropertyChanged += RidePlanningService_PropertyChanged;
            PlannedRide.PropertyChanged -= PlannedRide_PropertyChanged;
            // Attaches to the ride held by the service at this moment; if the service later swaps
            // rides, this handler stays on the old instance.
            PlannedRide.PropertyChanged += PlannedRide_PropertyChanged;
            foreach (var mapPlugin in MapViewModel.Plugins.OfType<IMapPluginWithDrawer>())
            {
                mapPlugin.ShowDrawerRequested -= MapDrawerHandler.DrawerPlugins_ShowDrawerRequested;
                mapPlugin.ShowDrawerRequested += MapDrawerHandler.DrawerPlugins_ShowDrawerRequested;
            }

            // Places the compass using the banner state at the time the page appears.
            CheckConnectivityAndSnappingCapability();
            // The snap flags are loaded off the calling path and applied on the main thread; the
            // task is not awaited, so OnAppearing returns before the flags arrive.
            threadHelper.InvokeOnBackgroundThread(() =>
            {
                _ = threadHelper.InvokeOnMainThreadAsync(async () =>
                {
                    IsSnapToTrailEnabled = await ridePlanningService.IsSnapToTrailEnabled();
                    IsSnapToRidesEnabled = await ridePlanningService.IsSnapToRidesEnabled();
                });
            }).Forget();
            return base.OnAppearing();
        }

        /// <summary>
        /// Teardown runs only after the service has left planning mode, so pushing a modal page
        /// (search, colour picker, tools) mid-plan keeps subscriptions and plugins alive. The
        /// PlannedRide handler is detached separately by the back, save and discard paths.
        /// </summary>
        public override Task OnDisappearing()
        {
            if (!ridePlanningService.IsInRidePlanningMode)
            {
                ridePlanningService.PropertyChanged -= RidePlanningService_PropertyChanged;
                foreach (var mapPlugin in MapViewModel.Plugins.OfType<IMapPluginWithDrawer>())
                {
                    mapPlugin.ShowDrawerRequested -= MapDrawerHandler.DrawerPlugins_ShowDrawerRequested;
                }
                
                // Every plugin in mapPlugins is cleaned up, including the gas plugin when it was
                // added.
                foreach (var plugin in mapPlugins)
                {
                    plugin.CleanUp();
                }
                UnsubscribeFromMessages();
            }
            // Reset the poor connectivity message to its default value when leaving this page.
            activeAlertStateService.PoorConnectivityMessage =  StringResources.NetworkInfoDrawerViewNoDataSignal;
            return base.OnDisappearing();
        }

        public CommandEx LocateUserCommand => new CommandEx(DoLocateUserCommand);

        /// <summary>
        /// A UserReadyException is shown as an alert, a PermissionDeniedException is ignored and
        /// any other exception propagates to the caller.
        /// </summary>
        public async Task DoLocateUserCommand()
        {
            try
            {
                await followModeMapPlugin.LocateMeTapped();
            }
            catch (UserReadyException e)
            {
                await dialogService.AlertAsync(e.Message, e.Title);
            }
            catch (PermissionDeniedException)
            {
                // the follow mode already prompted the user
            }
        }

        public CommandEx CompleteCommand => new CommandEx(DoCompleteCommand);

        /// <summary>
        /// Toggles the help box, always shows the route details panel and rebuilds the stop list
        /// from the current ride.
        /// </summary>
        public void DoCompleteCommand()
        {
            IsMessageBoxVisible = !IsMessageBoxVisible;
            IsRouteDetailsPanelVisible = true;

            PopulatePlannedRideStops();
        }

        public CommandEx BackButtonCommand => new CommandEx(DoBackButtonCommand);

        /// <summary>
        /// Unlike DiscardAndClose, this leaves planning mode without cancelling the ride's edits or
        /// publishing ModelUpdatedMessage; when the service is not in planning mode it just pops
        /// the modal.
        /// </summary>
        public async Task DoBackButtonCommand()
        {
            IsMessageBoxVisible = false;

            if (ridePlanningService.IsInRidePlanningMode)
            {
                PlannedRide.PropertyChanged -= PlannedRide_PropertyChanged;
                ridePlanningService.LeaveRidePlanningMode();
            }

            await navigationService.PopModal();
        }

        private bool expandRouteName;
        public bool ExpandRouteName
        {
            get
            {
                return expandRouteName;
            }
            set
            {
                if (expandRouteName == value)
                    return;
                expandRouteName = value;

                RaisePropertyChanged(nameof(ExpandRouteName));
            }
        }

        public CommandEx ShowMapLayersMenuCommand => new CommandEx(DoShowMapLayersMenuCommand);
        /// <summary>
        /// The tools page gets the same plugin collection the map uses, so layer changes made there
        /// act on this map.
        /// </summary>
        public async Task DoShowMapLayersMenuCommand()
        {
            var args = new ToolsPageModelArguments(MapViewModel.Plugins);
            await navigationService.NavigateToModal<ToolsPageModel>(args);
        }

        /// <summary>
        /// Can-execute reads AreContinueCommandsEnabled; the body needs at least two points, so a
        /// ride with one point only shows an alert.
        /// </summary>
        public virtual CommandEx SaveCommand => new CommandEx(DoSaveCommand, () => AreContinueCommandsEnabled);
        public async Task DoSaveCommand()
        {
            if (PlannedRide.FeatureCollection.AllPoints.Count() <= 1)
            {
                await dialogService.AlertAsync(String.Empty,
                    StringResources.RouteNeedsTwoOrMorePointsMessage,
                    StringResources.OkButtonText);
            }
            else
                await Save();
        }

        /// <summary>
        /// The parameter is ignored by can-execute; the body expects the tapped RouteStopViewModel.
        /// </summary>
        public virtual CommandEx DeleteCommand => new CommandEx(DoDeleteCommand, (_) => AreContinueCommandsEnabled);
        /// <summary>
        /// Counts how many times the stop's waypoint appears in the ride and passes that count to
        /// DeleteWaypoint after the user confirms. For example, a waypoint equal to entries 0 and 4
        /// gives occurrences [0, 4] and occurrenceNumber 2, while a single match, or none, gives 1.
        /// </summary>
        public async Task DoDeleteCommand(object selectedPoint)
        {
            if (selectedPoint != null)
            {
                var collectionPoints = selectedPoint as RouteStopViewModel;
                var occurrenceNumber = 0;
                var occurrences = new List<int>();
                var watoindex = 0;
                foreach (var waypoint in PlannedRide.FeatureCollection.Waypoints)
                {
                    if (waypoint.Equals(collectionPoints.CurrentWaypoint))
                    {
                        occurrences.Add(watoindex);
                    }

                    watoindex++;
                }

                if (occurrences.Count > 1)
                {
                    foreach (int i in occurrences)
                    {
                        occurrenceNumber++;
                    }
                }
                else
                {
                    occurrenceNumber = 1;
                }

                var result = await dialogService.ConfirmAsync(String.Empty,
                    StringResources.GeofenceEditPageModelConfirmDeleteTitle,
                    StringResources.OkString,
                    StringResources.CancelText);
                if (result)
                    await ridePlanningService.DeleteWaypoint(collectionPoints.CurrentWaypoint, occurrenceNumber);
            }

            // The drawer is closed whether the point was null, the user cancelled or the delete
            // went through.
            CloseDrawer();
        }

        public CommandEx PalletePickerCommand => new CommandEx(DoPalletePickerCommand);

        /// <summary>
        /// The current colour, possibly null, is sent to the picker; the chosen colour comes back
        /// through OnNavigatingBackTo.
        /// </summary>
        public async Task DoPalletePickerCommand()
        {
            await navigationService.NavigateToModal<ColorPickerPageModel>(SelectedPlannedRideColor);
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            // This ensures we we always show the satellite map tiles when in this mode.
            // MUST be called before the call to the base class to perform the navigation
            satelliteMapStylePlugin.ShowSatelliteMap = true;
            // The poor-connectivity text depends on whether trail snapping is switched on in the
            // configuration; OnDisappearing resets it.
            activeAlertStateService.PoorConnectivityMessage =  SnappingEnabled ? StringResources.TrailSnappingPoorConnectivityMessage : StringResources.NetworkInfoDrawerViewNoDataSignal;
            // The help box and icon are shown only when the page is opened with
            // RidePlanningModelArguments.
            if (parameter is RidePlanningModelArguments)
            {
                IsMessageBoxVisible = true;
                IsHelpIconVisible = true;
            }

            // Seeds the colour from the ride; when the ride has no colour, the previous value of
            // SelectedPlannedRideColor is kept.
            if (ridePlanningService.InProgressPlannedRide.Color.HasValue)
            {
                SelectedPlannedRideColor = ridePlanningService.InProgressPlannedRide.Color.Value;
            }

            await base.OnNavigatingTo(parameter);
        }

        /// <summary>
        /// Returning pages answer either with SearchV2EventArgs or a colour. Any other parameter,
        /// including null, sets SelectedPlannedRideColor to null and skips the colour update.
        /// </summary>
        public override async Task OnNavigatingBackTo(object parameter)
        {
            if (parameter != null && parameter is SearchV2EventArgs)
            {
                var searchV2EventArgs = parameter as SearchV2EventArgs;
                SearchText = searchV2EventArgs.SearchText;
                SearchResults = searchV2EventArgs.SearchResults;
            }
            else
            {
                SelectedPlannedRideColor = parameter as EntityColor?;
                if (SelectedPlannedRideColor != null)
                {
                    ridePlanningService.UpdateInProgressPlannedRideColor(SelectedPlannedRideColor.Value);
                    // Only a top drawer that accepts a Color refresh is told about the new colour.
                    if (MapDrawerHandler?.CurrentTopDrawerViewModel is IRefreshableDrawer<Color> colorDrawer)
                    {
                        await colorDrawer.RefreshAsync(Color.FromHex(SelectedPlannedRideColor.Value.ToColorString()));
                    }
                }
            }

            // Force showing trail visibility changes made within the drawer
            trailVisibilityMapPlugin.FetchAndSetPersistedTrailPreferences();
            await base.OnNavigatingBackTo(parameter);
        }

        /// <summary>
        /// Publishes the in-progress ride for drawing only when it has at least one waypoint and
        /// the map is already initialised; otherwise nothing is drawn from here.
        /// </summary>
        public override Task OnLoading(object parameter = null)
        {
            // this displays the in-progress planned ride on the map
            if (ridePlanningService.InProgressPlannedRide.FeatureCollection?.Waypoints != null &&
                ridePlanningService.InProgressPlannedRide.FeatureCollection.Waypoints.Any() &&
                MapViewModel.IsMapInitialized)
            {
                var plannedRideMessage = new ShowInProgressPlannedRideMessage(ridePlanningService.InProgressPlannedRide);
                eventHub.Publish(plannedRideMessage);
            }

            return base.OnLoading(parameter);
        }

        public override Task OnClosing()
        {
           // The controller is cleaned up when the page closes, separately from the plugin cleanup
           // in OnDisappearing.
           ridePlanningMapController.CleanUp();
           return base.OnClosing();
        }

        /// <summary>
        /// Passes true for each of the three footer classes found in SelectedDesignatedTrailTypes
        /// and false for the rest. Then the selected vehicle class, if any, gets false, which
        /// overrides the footer call when it is one of those three.
        /// </summary>
        public void SetStartingTrailOpacity()
        {
            SetFooterTailOpacity(TrailSystem.TrailSystemVehicleClass.DesignatedPaved);
            SetFooterTailOpacity(TrailSystem.TrailSystemVehicleClass.DesignatedUnpaved);
            SetFooterTailOpacity(TrailSystem.TrailSystemVehicleClass.UnmaintainedORV);

            if (ridePlanningService.SelectedVehicleClass.HasValue)
            {
                trailVisibilityService.SetOpacityForVehicleClassCode(false, ridePlanningService.SelectedVehicleClass.Value);
            }
        }

        /// <summary>
        /// Maps service property changes onto this page: help text and button visibility are
        /// re-notified, adjustment-mode changes may open the route panel, and a swapped ride
        /// rebuilds the stop list.
        /// </summary>
        public void RidePlanningService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IRidePlanningService.HelpMessageText))
            {
                RaisePropertyChanged(nameof(MessageBoxText));
            }
            else if (e.PropertyName == nameof(IRidePlanningService.IsHelpMessageBoxOkayButtonVisible))
            {
                RaisePropertyChanged(nameof(IsButtonVisible));
            }
            else if (e.PropertyName == nameof(IRidePlanningService.IsInAnyAdjustmentMode))
            {
                var showRouteDetails = false;

                // Ad hoc mode needs at least three waypoints before the panel opens, control-point
                // mode two. For example, two waypoints in control-point mode hide the help box and
                // show the panel, while two in ad hoc mode change nothing.
                if (ridePlanningService.IsInAdhocAdjustmentMode && ridePlanningService.InProgressPlannedRide.FeatureCollection.Waypoints.Count() >= 3)
                {
                    //This is pretty awkward, but we need to figure out if this is the last item to be added. 
                    //If so we don't show the message box.
                    showRouteDetails = true;
                }
                else if (ridePlanningService.IsInControlPointAdjustmentMode && ridePlanningService.InProgressPlannedRide.FeatureCollection.Waypoints.Count() >= 2)
                {
                    //This is pretty awkward, but we need to figure out if this is the last item to be added. If so we don't show the message box.
                    //ControlPoint never adds the origin by default and also uses a different threshold for it's code. 
                    showRouteDetails = true;
                }

                // Show Route Details panel and handle UI for state of message box.
                if (showRouteDetails)
                {
                    IsMessageBoxVisible = false;
                    IsRouteDetailsPanelVisible = true;
                }
            }
            else if (e.PropertyName == nameof(IRidePlanningService.InProgressPlannedRide))
            {
                PopulatePlannedRideStops();
            }
        }

        /// <summary>
        /// A single helper for the footer classes: true when the class is in
        /// SelectedDesignatedTrailTypes, false otherwise.
        /// </summary>
        private void SetFooterTailOpacity(TrailSystem.TrailSystemVehicleClass footerTrail)
        {
            if (ridePlanningService.SelectedDesignatedTrailTypes.Contains(footerTrail))
            {
                trailVisibilityService.SetOpacityForVehicleClassCode(true, footerTrail);
                return;
            }

            trailVisibilityService.SetOpacityForVehicleClassCode(false, footerTrail);
        }

        /// <summary>
        /// Only Name changes are handled; the property update and the OnPlannedRideNameChanged
        /// event are marshalled to the main thread, and the returned task is not awaited.
        /// </summary>
        private void PlannedRide_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PlannedRide.Name))
            {
                _ = threadHelper.InvokeOnMainThreadAsync(() =>
                {
                    PlannedRideName = PlannedRide.Name;
                    OnPlannedRideNameChanged?.Invoke(PlannedRide.Name);
                });
            }
        }

        /// <summary>
        /// This handler will be called async'lly by message broker
        /// </summary>
        /// <param name="msg"></param>
        private void CheckConnectivityAndSnappingCapability(NetworkChangedMessage msg = null)
        {
            CompassY = ActiveAlertBannerIsVisible ? ActiveAlertBannerViewHeight : 0;
        }

        private bool GetSnapTrailSetting()
        {
            return configService.CurrentConfiguration?.SnappingToTrailsEnabled ?? false;
        }

        /// <summary>
        /// Each subscription is made only when its token is null, so calling this on every
        /// OnAppearing never stacks duplicate handlers.
        /// </summary>
        private void SubscribeToMessages()
        {
            if (this.networkChangedMessageToken == null)
            {
                // Subscribed with Subscribe rather than SubscribeOnUiThread, so the handler may
                // run off the UI thread.
                this.networkChangedMessageToken = this.eventHub.Subscribe<NetworkChangedMessage>(CheckConnectivityAndSnappingCapability);
            }
            if (configRepoUpdatedMessage == null)
            {
                // Only Update operations on the configuration repository reload the two snap
                // flags; other operations are ignored.
                configRepoUpdatedMessage = eventHub.SubscribeOnUiThread<RepositoryUpdatedMessage<Configuration>>(async (msg) =>
                {
                    if (msg.RepositoryOperation == RepositoryOperation.Update)
                    {
                        IsSnapToTrailEnabled = await ridePlanningService.IsSnapToTrailEnabled();
                        IsSnapToRidesEnabled = await ridePlanningService.IsSnapToRidesEnabled();
                    }
                });
            }
            if(closeDrawerToken == null)
            {
                // Also a plain Subscribe, so CloseDrawer's publishes may come from a non-UI
                // thread.
                closeDrawerToken = eventHub.Subscribe<CloseRidePlanningDrawerMessage>((msg) =>
                {
                    CloseDrawer();
                } );
            }

            if (navigateToMapItemDetailMessageToken == null)
            {
                navigateToMapItemDetailMessageToken = eventHub.SubscribeOnUiThread<NavigateToMapItemDetailMessage>((msg) =>
                {
                    this.MapDrawerHandler.SetCurrentTopDrawer(msg);

                });
            }

            if (addControlPointMessageToken == null)
            {
                // Routed through AddControlPointToPlannedRide, which drops the message while a
                // save or discard is running.
                addControlPointMessageToken = eventHub.SubscribeOnUiThread<AddControlPointMessage>((msg) =>
                {
                    AddControlPointToPlannedRide(msg);
                });
            }

            if (routeDetailsPanelToken == null)
            {
                routeDetailsPanelToken = eventHub.SubscribeOnUiThread<UpdateRouteDetailPanelMessage>(msg =>
                {
                    // This is called from RidePlanningService to update the route details panel.
                    PopulatePlannedRideStops();
                });
            }
        }

        /// <summary>
        /// Each token is nulled after unsubscribing so a later SubscribeToMessages subscribes
        /// again.
        /// </summary>
        private void UnsubscribeFromMessages()
        {
            if (this.networkChangedMessageToken != null)
            {
                this.eventHub.Unsubscribe<NetworkChangedMessage>(this.networkChangedMessageToken);
                this.networkChangedMessageToken = null;
            }
            if (configRepoUpdatedMessage != null)
            {
                eventHub.Unsubscribe<RepositoryUpdatedMessage<Configuration>>(configRepoUpdatedMessage);
                configRepoUpdatedMessage = null;
            }
            if (closeDrawerToken != null)
            {
                eventHub.Unsubscribe<CloseRidePlanningDrawerMessage>(closeDrawerToken);
                closeDrawerToken = null;
            }
            if (navigateToMapItemDetailMessageToken != null)
            {
                eventHub.Unsubscribe<NavigateToMapItemDetailMessage>(navigateToMapItemDetailMessageToken);
                navigateToMapItemDetailMessageToken = null;
            }
            if (addControlPointMessageToken != null)
            {
                eventHub.Unsubscribe<AddControlPointMessage>(addControlPointMessageToken);
                addControlPointMessageToken = null;
            }
            if (routeDetailsPanelToken != null)
            {
                eventHub.Unsubscribe<UpdateRouteDetailPanelMessage>(routeDetailsPanelToken);
                routeDetailsPanelToken = null;
            }
        }

        private void AddControlPointToPlannedRide(AddControlPointMessage msg)
        {
                //If the screen is not active and receive this message, it will be processed and added to the planned ride previewed on the map
                //currently. This will break the user experience.
                if (!AreContinueCommandsEnabled)
                    return;
            
                // Only features whose FeatureType string equals the Viapoint enum name are added,
                // anchored at the current map centre.
                if (msg.PlannedRideFeature.Properties.FeatureType == PlannedRideFeatureProperties.FeatureTypes.Viapoint.ToString())
                {
                    ridePlanningService.AddControlPointToPlannedRide(MapViewModel.CurrentCamera.Center, msg.PlannedRideFeature, msg.ConvertToWaypoint);
                }
        }

        public virtual CommandEx DoneCommand => new CommandEx(Done, () => AreContinueCommandsEnabled);
        /// <summary>
        /// With any features in the ride, an action sheet offers Save, Discard or Cancel; an empty
        /// ride is discarded and closed with no prompt. The sheet is shown without awaiting, so
        /// Done returns as soon as it is displayed.
        /// </summary>
        private async Task Done()
        {
            // If there are point or line features within the new plan, present the alert
            // If there are none(like when user tapped Plus then Done without makign any changes), don't present any dialog
            if (PlannedRide.FeatureCollection != null && PlannedRide.FeatureCollection.Any())
            {
                ActionSheetConfig actionConfig = new ActionSheetConfig();

                actionConfig.Title = StringResources.ActionSheetSaveChangesToRoute;
                actionConfig.Add(StringResources.ActionSheetSave, async () =>
                {
                    // Same two-point rule as DoSaveCommand.
                    if (PlannedRide.FeatureCollection.AllPoints.Count() <= 1)
                    {
                        await dialogService.AlertAsync(String.Empty,
                            StringResources.RouteNeedsTwoOrMorePointsMessage,
                            StringResources.OkButtonText);
                    }
                    else
                        await Save();
                });
                actionConfig.Add(StringResources.ActionSheetDiscard, async () =>
                {
                    await DiscardAndClose();
                });
                actionConfig.Add(StringResources.ActionSheetCancel, () =>
                {
                    // Do nothing, return to page
                });

                dialogService.ActionSheet(actionConfig);
            }
            else
            {
                // Allow popping without prompt and without any state change
                await DiscardAndClose();
            }
        }

        /// <summary>
        /// Order matters: pending routing requests are cancelled and commands disabled before edits
        /// are applied and saved, so no late route result or second tap changes the ride during the
        /// save.
        /// </summary>
        private async Task Save()
        {
            try
            {
                ridePlanningService.CancelPendingRoutingRequests();

                ChangeContinueCommandsCanExecute(false);
                ShowProgressDialog(StringResources.SavingText);
                 
                PlannedRide.ApplyAllEdits();

                await ridePlanningService.Save();

                // Captured before leaving planning mode because PlannedRide re-reads the service
                // on every access, and this is the ride SelectOnMap must receive.
                var plannedRide = PlannedRide;
                PlannedRide.PropertyChanged -= PlannedRide_PropertyChanged;
                ridePlanningService.LeaveRidePlanningMode();

                var analyticsParameter = new Dictionary<string,string>();
                analyticsParameter.Add("type", "New/Edit");
                App.Localytics.TagEvent(AnalyticsEventTags.RidePlanning.TapRidePlanningItem, analyticsParameter);

                // Tell map to select this newly created planned ride
                await mapController.SelectOnMap(plannedRide);
                await navigationService.PopModal();
            }
            catch (Exception ex)
            {
                // A save whose inner exception is NetworkUnreachableException still leaves
                // planning mode, pops the modal and sends the user to the map, with the commands
                // left disabled. Any other failure re-enables the commands and keeps the page
                // open.
                if (ex.InnerException is NetworkUnreachableException)
                {
                    this.Log().Error(ex, "Unable to sync Save changes to the planned ride.");

                    PlannedRide.PropertyChanged -= PlannedRide_PropertyChanged;
                    ridePlanningService.LeaveRidePlanningMode();
                    await navigationService.PopModal();

                    // Navigate to map as detail page would only be showing an exception page.
                    PageNavigationHelper.NavigateToMap(eventHub);
                }
                else
                {
                    ChangeContinueCommandsCanExecute(true);
                    this.Log().Error(ex, "Unable to Save changes to the planned ride.");
                }
            }
            finally
            {
                // Runs on every path, success or failure, so the saving dialog never stays up.
                HideProgressDialog();
            }
        }

        /// <summary>
        /// Mirrors Save but cancels the ride's edits and publishes ModelUpdatedMessage so other
        /// listeners redraw the unchanged ride; on failure the commands are re-enabled and the page
        /// stays.
        /// </summary>
        private async Task DiscardAndClose()
        {
            try
            {
                ridePlanningService.CancelPendingRoutingRequests();

                ChangeContinueCommandsCanExecute(false);

                // same methods applies as Save except we don't save our edits on the model.
                PlannedRide.CancelAllEdits();

                // Broadcast that your model has been updated, via the Message Broker
                eventHub.Publish(new ModelUpdatedMessage<PlannedRide>(PlannedRide));
                PlannedRide.PropertyChanged -= PlannedRide_PropertyChanged;
                ridePlanningService.LeaveRidePlanningMode();
                await navigationService.PopModal();
            }
            catch (Exception ex)
            {
                ChangeContinueCommandsCanExecute(true);
                this.Log().Error(ex, "Unable to Discard changes to the planned ride.");
            }
        }

        /// <summary>
        /// Rebuilds the whole stop list from the ride's waypoints. Each stop gets its 1-based
        /// number, whether a stop follows it, its segment distance, the current SnapActionsToBottom
        /// value, the route colour and the shared DeleteCommand. For example, three waypoints give
        /// numbers 1, 2 and 3 with follow flags true, true and false, and the last distance is then
        /// forced to 0.
        /// </summary>
        private void PopulatePlannedRideStops()
        {
            if (PlannedRide != null && PlannedRide.FeatureCollection != null)
            {
                var allStops = new ObservableCollection<RouteStopViewModel>();

                var stopsList = PlannedRide.FeatureCollection.Waypoints.ToList();

                var numberOfStops = stopsList.Count;

                // The chosen colour is converted through its hex string; with no choice, the app's
                // primary colour is used.
                var color = SelectedPlannedRideColor != null ? Color.FromHex(SelectedPlannedRideColor.Value.ToColorString()) : ColorPalette.PrimaryAppColor;

                for (var i = 0; i < numberOfStops; i++)
                {
                    var currentStop = stopsList[i];
                    var distanceFromHereToNextStop = ridePlanningService.GetTotalDistanceOfSegments(currentStop);

                    allStops.Add(new RouteStopViewModel(currentStop, i != (numberOfStops - 1), distanceFromHereToNextStop, SnapActionsToBottom, i+1, color, DeleteCommand));
                }

                // Last Viewmodel has no outputted segments, so set it manually to 0
                var lastViewModel = allStops.LastOrDefault();
                if (lastViewModel != null)
                    lastViewModel.TotalDistanceInMeters = 0;

                // Assigning a new collection, rather than clearing the old one, raises the notices
                // for RouteStops and the drag commands in a single step.
                RouteStops = new ObservableCollection<RouteStopViewModel>(allStops);
                // The total is formatted with one decimal place in miles or kilometres, following
                // the user's units.
                var text = UserUnitsConverter.NumberAndUnits(ridePlanningService.CalculateTotalDistanceOfRoute(allStops), UserUnits.MiKm, "F1");
                RouteDistance = text;
            }
        }

        /// <summary>
        /// Empties the top drawer, hides external content and signals that drawers are done, with
        /// PlannedRideMapPlugin excluded from that last message.
        /// </summary>
        private void CloseDrawer()
        {
            // Replace the top drawer with an empty one
            eventHub.Publish(new NavigateToMapItemDetailMessage(new NoTopDrawerViewModel(), false));

            // close the cloud portal
            eventHub.Publish(new HideExternalContentMessage());
            eventHub.Publish(new DoneWithDrawerMessage
            {
                ExcludedPluginType = typeof(PlannedRideMapPlugin)
            });
        }

        /// <summary>
        /// The reference is cleared only when the dialog was showing; otherwise it is kept as is.
        /// </summary>
        private void HideProgressDialog()
        {
            if (progressDialog != null && progressDialog.IsShowing)
            {
                progressDialog.Hide();
                progressDialog = null;
            }
        }

        private void ShowProgressDialog(string title)
        {
            // Shows the loading dialog right away with the given title and no cancel action.
            progressDialog = dialogService.Loading(title, null, null, true);
        }

        /// <summary>
        /// Sets the flag read by the can-execute predicates of Done, Save and Delete, then asks
        /// each command to re-query it.
        /// </summary>
        private void ChangeContinueCommandsCanExecute(bool canExecute)
        {
            AreContinueCommandsEnabled = canExecute;
            DoneCommand.ChangeCanExecute();
            SaveCommand.ChangeCanExecute();
            DeleteCommand.ChangeCanExecute();
        }
    }
}
