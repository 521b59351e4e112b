/*
 * Draws planned rides on the map and turns taps and camera moves into ride-planning actions.
 * EntityToFeatures builds features for each ride in Models: a start point, numbered waypoints, via
 * points, and polylines made by merging route segments. Models combines shared, activity-feed and
 * repository rides, or holds only the in-progress ride in ride planning mode. Initialize enables
 * selection, restores the persisted show-on-map switch, and subscribes to event hub messages and
 * ride planning service events, and CleanUp detaches them. In planning mode, taps open control
 * point or ad hoc drawers after panning, and camera moves redraw straight segments and restart a
 * 500 ms settle timer that requests a ground guidance route.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;
using Splat;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map.Animations;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.V2;
using PlannedRide = DalleVik.Portable.Models.V2.PlannedRide;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.PageModels.MapTab.MapPlugins;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage.V2;
using DalleVik.Portable.Map;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Map plugin for planned rides. Selection, switching and drawer plumbing come from the base
    /// class, and this class supplies the features for each ride and the ride-planning tap
    /// handling.
    /// </summary>
    public class PlannedRideMapPlugin : SwitchableSelectableMapPlugin<PlannedRide>, IEnableLogger, IMapPluginWithShowOnMapSwitch, IMapPluginWithSwitch, IMapMenuItemPlugin, ISharableContentMapPlugin<PlannedRide>, IActivityFeedItemMapPlugin<PlannedRide>
    {
        /// <summary>
        /// Root layer names passed to EnableSelection, so taps on features in these layers select
        /// planned rides.
        /// </summary>
        public const string RootLayerName = "plannedRides";
        public const string RootOffTrailLayerName = "plannedRidesOffTrail";
        /// <summary>
        /// Prefix for control point layer ids. In planning mode a selector for it is added to
        /// OnlySelectedLayers.
        /// </summary>
        public const string SelectedControlPointLayerPattern = "plannedRidesEditViapoint";
        /// <summary>
        /// Polyline attribute holding "True" or "False" for the ground guidance spinner. It is
        /// written as false on creation and toggled by SetWaitSpinnerVisibilityOnPreviewSegments.
        /// </summary>
        public const string WaitSpinnerLayerPropertyName = "waitSpinner";
        /// <summary>
        /// Polyline attribute holding the id of a route segment, or a comma-joined list when
        /// several segments were merged into one polyline. MapTapped passes it to the control point
        /// mode.
        /// </summary>
        public const string SegmentIdKey = "segmentId";
        /// <summary>
        /// Used as the camera pan animation time and also as the wait after a pan, so callers
        /// resume once the pan should be done.
        /// </summary>
        public const int PanCameraToCoordinateAnimationLengthInMs = 500;

        /// <summary>
        /// Feed item from the last ShowActivityFeedItem call. While it is set, ShowDrawer opens the
        /// activity item drawer for activity-feed rides.
        /// </summary>
        protected ActivityFeedItem activityFeedItem;
        /// <summary>
        /// Preview polylines from the most recent EntityToFeatures call that had a route preview.
        /// The spinner toggle acts on these.
        /// </summary>
        protected IEnumerable<PolylineFeature> currentRoutePreviewSegmentFeatures;
        /// <summary>
        /// Lazy OfType view over the feature list of the most recent EntityToFeatures call,
        /// covering both route and preview polylines. SetPlannedRideColor recolors through it.
        /// </summary>
        protected IEnumerable<PolylineFeature> currentRouteSegmentFeatures;
        /// <summary>
        /// The three ride sources that SetModelsForDisplay combines. Their contents are replaced by
        /// the show and hide methods and by event hub messages.
        /// </summary>
        protected ObservableCollectionEx<PlannedRide> externalSharePlannedRides;
        protected ObservableCollectionEx<PlannedRide> activityFeedPlannedRides;
        protected ObservableCollectionEx<PlannedRide> inProgressPlannedRides;

        /// <summary>
        /// Line opacity given to the "Unselected" layers of the PlannedRide overlay in planning
        /// mode.
        /// </summary>
        const float OpacityForOtherPlannedRides = 0.6f;
        /// <summary>
        /// Key passed to RemoveLayerAnimator when the spinner stops.
        /// </summary>
        const string GroundGuidanceSpinnerAnimationKey = "GroundGuidanceSpinnerAnimationKey";

        readonly IRepositoryFeed<PlannedRide> repositoryFeed;
        readonly IFeatureService featureService;
        readonly IRidePlanningService ridePlanningService;
        readonly IConfigurationService configurationService;
        /// <summary>
        /// Created only if the service is in planning mode at construction. It decides whether a
        /// camera change is large enough to redraw straight segments.
        /// </summary>
        readonly MapRefreshRegulator mapRefreshRegulator;

        /// <summary>
        /// Coordinate of the control point being adjusted, set by TurnOnControlPointAdjustmentMode.
        /// </summary>
        ILatLon activeControlPoint;

        /// <summary>
        /// Tokens returned by SubscribeOnUiThread and handed back to Unsubscribe in CleanUp. The
        /// in-progress and ad hoc tokens are only assigned in planning mode.
        /// </summary>
        object showEntitiesMessageToken;
        object showActivityFeedItemMessageToken;
        object hideExternalContentMessageToken;
        object showInProgressPlannedRideMessageToken;
        object showRidePlanningAdhocDrawerMessageToken;

        /// <summary>
        /// Map whose PropertyChanged was hooked in Initialize. It is kept so CleanUp can detach the
        /// handler, and it stays null outside planning mode.
        /// </summary>
        MapViewModel savedMapViewModelForEventUnsubscription;

        MultiSourceObservableCollection<PlannedRide> models;

        /// <summary>
        /// The three source collections must exist before SetModelsForDisplay wraps them. Field
        /// initializers such as mapSettledTimer run before this body, so the timer is already
        /// available for the Elapsed hookup.
        /// </summary>
        public PlannedRideMapPlugin(
            IRepositoryFeed<PlannedRide> repositoryFeed,
            IConfigurationService configurationService,
            Func<Storage.V2.IPlannedRideRepository> repositoryGetter,
            IFeatureService featureService,
            IEventHub eventHub,
            IRidePlanningService ridePlanningService,
            Portable.Extensions.IThreadInvocationHelper threadHelper) : base(eventHub, repositoryGetter, ridePlanningService, threadHelper)
        {
            this.repositoryFeed = repositoryFeed;
            this.featureService = featureService;
            this.ridePlanningService = ridePlanningService;
            this.configurationService = configurationService;

            this.externalSharePlannedRides = new ObservableCollectionEx<PlannedRide>();
            this.activityFeedPlannedRides = new ObservableCollectionEx<PlannedRide>();
            this.inProgressPlannedRides = new ObservableCollectionEx<PlannedRide>();

            // Reads this.ridePlanningService, so the field assignments above must come first.
            this.SetModelsForDisplay(repositoryFeed);

            if (this.ridePlanningService != null && this.ridePlanningService.IsInRidePlanningMode)
            {
                this.mapRefreshRegulator = new MapRefreshRegulator(0.0001, 0.001f, 0.001f);
                // The settle timer is only wired in planning mode. Outside that mode it is never
                // started, because camera handling is only subscribed in planning mode.
                this.mapSettledTimer.Elapsed += this.MapSettledTimer_Elapsed;
            }
        }

        /// <summary>
        /// Route polylines per ride Guid, reused by EntityToFeatures while the ride's coordinate
        /// count still matches.
        /// </summary>
        Dictionary<Guid, List<PolylineFeature>> cachedRideDetails = new Dictionary<Guid, List<PolylineFeature>>();

        /// <summary>
        /// One-shot 500 ms timer (AutoReset false). Because it is restarted on every camera change,
        /// it elapses 500 ms after the last change. Elapsed is raised on a thread-pool thread.
        /// </summary>
        Timer mapSettledTimer = new Timer(500) { AutoReset = false };

        public string MenuItemID => "btnPlannedRidesToggle";
        public bool IsMenuItemWithNavigation => false;
        /// <summary>
        /// Chooses between the routes text and the planned rides text according to the feature
        /// service.
        /// </summary>
        public string MenuItemDescription => this.featureService.UseRoutesText() ? StringResources.RoutesText : StringResources.PlannedRides;
        public string MenuItemIcon => "DalleVik.Portable.Resources.ShowRoute.png";

        public MapOverlay SwitchableOverlay => SelectableOverlay;

        public override bool IsEnabled => true;

        public int GroupSection { get { return 2; } }

        /// <summary>
        /// Combined ride collection that selection runs over. The private setter skips equal
        /// values, so PropertyChanged is raised only on a real replacement.
        /// </summary>
        public MultiSourceObservableCollection<PlannedRide> Models
        {
            get { return this.models; }
            private set
            {
                if (Equals(this.Models, value))
                {
                    return;
                }

                this.models = value;
                this.RaisePropertyChanged(nameof(Models));
            }
        }

        /// <summary>
        /// Order matters: base initialization runs first, then selection is enabled on this
        /// plugin's layers, then the persisted switch state is read from the
        /// "IsPlannedRidesLayerEnabled" configuration key.
        /// </summary>
        public override async Task Initialize(MapViewModel map)
        {
            await base.Initialize(map);
            await EnableSelectionForLayers();
            await this.EnablePersistedShowOnMap(this.configurationService, "IsPlannedRidesLayerEnabled");

            this.repositoryFeed.Entities.CollectionChanged += this.RepositoryChanged;

            if (this.RidePlanningService.IsInRidePlanningMode)
            {
                // Makes the map update CurrentCamera while panning. MapViewModel_PropertyChanged
                // listens for exactly that property change.
                map.UpdateCurrentCameraWhenPanning = true;
                map.PropertyChanged += this.MapViewModel_PropertyChanged;
                this.savedMapViewModelForEventUnsubscription = map;

                // Dims the line opacity of unselected planned ride layers, leaving the in-progress
                // ride visually prominent.
                this.SetOpacityForUnselectedPlannedRides();
            }

            this.SubscribeToEvents();
        }

        /// <summary>
        /// Mirrors Initialize and SubscribeToEvents by unsubscribing each event hub token, the
        /// repository handler, the map handler and the four ride planning service events.
        /// </summary>
        public override void CleanUp()
        {
            base.CleanUp();

            EventHub.Unsubscribe<ShowEntitiesMessage>(showEntitiesMessageToken);
            EventHub.Unsubscribe<ShowActivityFeedItemMessage>(showActivityFeedItemMessageToken);
            EventHub.Unsubscribe<HideExternalContentMessage>(hideExternalContentMessageToken);
            EventHub.Unsubscribe<ShowInProgressPlannedRideMessage>(showInProgressPlannedRideMessageToken);
            EventHub.Unsubscribe<ShowRidePlanningAdhocDrawerMessage>(showRidePlanningAdhocDrawerMessageToken);

            this.repositoryFeed.Entities.CollectionChanged -= this.RepositoryChanged;

            // The map handler was only attached in planning mode, which is why the saved map is
            // checked first.
            if (this.savedMapViewModelForEventUnsubscription != null)
            {
                this.savedMapViewModelForEventUnsubscription.PropertyChanged -= this.MapViewModel_PropertyChanged;
            }

            this.RidePlanningService.OnUserTrackedRideFeaturesRequested -= this.RidePlanningService_OnUserTrackedRideFeaturesRequested;
            this.RidePlanningService.OnStartGroundGuidanceSpinnerAnimation -= this.RidePlanningService_OnStartGroundGuidanceSpinnerAnimation;
            this.RidePlanningService.OnStopGroundGuidanceSpinnerAnimation -= this.RidePlanningService_OnStopGroundGuidanceSpinnerAnimation;
            this.RidePlanningService.OnPlannedRideChangedColor -= this.RidePlanningService_OnPlannedRideChangedColor;
        }

        /// <summary>
        /// A ride that is in the activity-feed list (compared with ModelBaseEqualityComparer) opens
        /// the activity item drawer for the stored feed item. Any other parameter opens the planned
        /// ride drawer, and so does any call made while no feed item is set.
        /// </summary>
        public override Task ShowDrawer(object parameter)
        {
            var plannedRide = parameter as PlannedRide;
            if (plannedRide != null && this.activityFeedPlannedRides.Contains<ModelBase>(plannedRide, ModelBaseEqualityComparer.Default) && this.activityFeedItem != null)
            {
                this.ShowDrawer<ActivityItemDrawerViewModel>(new ActivityItemDrawerViewModelArguments(new ActivityListItem(this.activityFeedItem), null));
                return Task.CompletedTask;
            }

            this.ShowDrawer<PlannedRideDrawerViewModel>(parameter);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Used with a tap position. Picks the ride's feature point closest to the tap. A via point
        /// switches to control point adjustment without a segment id. Any other point is read as
        /// waypoint properties and shown in the ride planning drawer. A parameter that is not a
        /// PlannedRide does nothing.
        /// </summary>
        public override async Task ShowDrawer(object parameter, ILatLon tappedPos)
        {
            var plannedRide = parameter as PlannedRide;
            if (plannedRide != null)
            {
                var featurePointClosestToTappedCoord = this.RidePlanningService.GetClosestFeaturePoint(plannedRide, tappedPos);
                if (featurePointClosestToTappedCoord.Properties.FeatureType == PlannedRideFeatureProperties.FeatureTypes.Viapoint.ToString())
                {
                    await this.TurnOnControlPointAdjustmentMode(tappedPos, null, featurePointClosestToTappedCoord);
                }
                else
                {
                    object associatedModel = null;
                    var props = (PlannedRideFeatureWaypointProperties)featurePointClosestToTappedCoord.Properties;
                    // Stops whose OriginalType is "generated" have no backing model, so the drawer
                    // receives a null Model for them.
                    if (props.OriginalType != "generated")
                    {
                        associatedModel = await this.RidePlanningService.LoadModelForStop(props.OriginalId, props.OriginalType);
                    }

                    var drawerArgs = new PlannedRideDrawerArguments
                    {
                        PlannedRideFeature = featurePointClosestToTappedCoord,
                        Model = associatedModel,
                        SummaryViewType = RidePlanningSummaryViewType.Default
                    };

                    this.ShowDrawer<RidePlanningDrawerViewModel>(drawerArgs);
                }
            }
        }

        /// <summary>
        /// In planning mode the base pre-tap behaviour is skipped entirely, because MapTapped below
        /// takes over tap handling.
        /// </summary>
        public override void BeforeMapTapped()
        {
            if (this.RidePlanningService.IsInRidePlanningMode)
            {
                return;
            }

            base.BeforeMapTapped();
        }

        /// <summary>
        /// Replaces the shared ride list with the PlannedRide entries of the input and selects the
        /// first one. With no planned rides, the list is emptied and nothing is selected. The
        /// filtered query is lazy and is enumerated twice.
        /// </summary>
        public Task ShowSharedContent(IEnumerable<IShareableModel> models)
        {
            var plannedRides = models.Where(arg => arg is PlannedRide).Cast<PlannedRide>();
            this.externalSharePlannedRides.Set(plannedRides.ToList());

            var plannedRide = plannedRides.FirstOrDefault();
            if (plannedRide != null)
            {
                this.OnEntitySelected(typeof(PlannedRide).Name, false, plannedRide.GuidKey);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Empties the shared ride list by removing from the front until Count reaches zero.
        /// </summary>
        public Task HideSharedContent()
        {
            while (this.externalSharePlannedRides.Count > 0)
            {
                this.externalSharePlannedRides.RemoveAt(0);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// A null input leaves the list unchanged. Otherwise the list is replaced and every given
        /// ride is selected in turn by its GuidKey.
        /// </summary>
        public Task ShowActivityFeedItemContent(IEnumerable<PlannedRide> models)
        {
            if (models != null)
            {
                this.activityFeedPlannedRides.Set(models.ToList());

                foreach (var plannedRide in models)
                {
                    this.OnEntitySelected(typeof(PlannedRide).Name, false, plannedRide.GuidKey);
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Clearing activityFeedItem as well makes ShowDrawer fall back to the planned ride drawer.
        /// </summary>
        public Task HideActivityFeedItemContent()
        {
            this.activityFeedPlannedRides.Clear();
            this.activityFeedItem = null;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Registers the UI-thread handlers and keeps their tokens for CleanUp. Each handler
        /// returns early while AreMessagesEnabled is false. For the feed item message that check
        /// happens inside ShowActivityFeedItem.
        /// </summary>
        public void SubscribeToEvents()
        {
            this.showEntitiesMessageToken = EventHub.SubscribeOnUiThread<ShowEntitiesMessage>(
                async (message) =>
                {
                    if (!AreMessagesEnabled)
                    {
                        return;
                    }

                    await this.ShowSharedContent(message.Entities);
                });

            this.showActivityFeedItemMessageToken = EventHub.SubscribeOnUiThread<ShowActivityFeedItemMessage>(
                (message) =>
                {
                    this.ShowActivityFeedItem(message.FeedItem, message.Models);
                });

            this.hideExternalContentMessageToken = EventHub.SubscribeOnUiThread<HideExternalContentMessage>(
                async (message) =>
                {
                    if (!AreMessagesEnabled)
                    {
                        return;
                    }

                    // Hiding external content clears both the shared rides and the activity-feed
                    // rides together.
                    await this.HideSharedContent();
                    await this.HideActivityFeedItemContent();
                });

            if (this.RidePlanningService.IsInRidePlanningMode)
            {
                this.showInProgressPlannedRideMessageToken = EventHub.SubscribeOnUiThread<ShowInProgressPlannedRideMessage>(
                    (message) =>
                    {
                        if (!AreMessagesEnabled)
                        {
                            return;
                        }

                        // The in-progress list holds at most this one ride. The first message
                        // fills it with Set on the main thread without awaiting, and later
                        // messages Refresh the existing list.
                        var plannedRideList = new List<PlannedRide> { message.PlannedRide };

                        if (this.inProgressPlannedRides.Any())
                        {
                            this.inProgressPlannedRides.Refresh(plannedRideList);
                        }
                        else
                        {
                            threadHelper.InvokeOnMainThreadAsync(() => this.inProgressPlannedRides.Set(plannedRideList));
                        }

                        this.OnEntitySelected(typeof(PlannedRide).Name, false, message.PlannedRide.GuidKey);
                    });

                this.showRidePlanningAdhocDrawerMessageToken = EventHub.SubscribeOnUiThread<ShowRidePlanningAdhocDrawerMessage>(
                    async (message) =>
                    {
                        if (!AreMessagesEnabled)
                        {
                            return;
                        }

                        await this.TurnOnAdHocPointMode(message.Position, message.Location);
                    });

                // Ride planning service events are attached only in planning mode. CleanUp
                // detaches them unconditionally.
                this.RidePlanningService.OnUserTrackedRideFeaturesRequested += this.RidePlanningService_OnUserTrackedRideFeaturesRequested;
                this.RidePlanningService.OnStartGroundGuidanceSpinnerAnimation += this.RidePlanningService_OnStartGroundGuidanceSpinnerAnimation;
                this.RidePlanningService.OnStopGroundGuidanceSpinnerAnimation += this.RidePlanningService_OnStopGroundGuidanceSpinnerAnimation;
                this.RidePlanningService.OnPlannedRideChangedColor += this.RidePlanningService_OnPlannedRideChangedColor;
            }
        }

        /// <summary>
        /// Tap routing in planning mode while neither adjustment mode is active. A polyline of
        /// another ride or trail starts an ad hoc point. A segment of the in-progress ride starts
        /// control point adjustment. An empty tap, or a trail polyline of the in-progress ride,
        /// also starts an ad hoc point. Handled taps return true, and everything else goes to the
        /// base class.
        /// </summary>
        public override async Task<bool> MapTapped(ILatLon position, MapFeature tappedFeature)
        {
            if (this.RidePlanningService.IsInRidePlanningMode && !RidePlanningService.IsInAdhocAdjustmentMode && !this.RidePlanningService.IsInControlPointAdjustmentMode)
            {
                if (tappedFeature is PolylineFeature && !this.TappedPolylineFeatureIsTheInProgressPlannedRide(tappedFeature))
                {
                    await this.TurnOnAdHocPointMode(position, null);
                    return true;
                }

                if (this.RidePlanningService.InProgressPlannedRide.FeatureCollection != null)
                {
                    // The segment branch needs line-string geometry in the in-progress ride and a
                    // tapped polyline carrying segmentId, since that id tells the service which
                    // segment is being adjusted.
                    if (this.RidePlanningService.InProgressPlannedRide.FeatureCollection.Any(x => x.Geometry is PlannedRideLineStringGeometry) &&
                        tappedFeature is PolylineFeature &&
                            tappedFeature.StringAttributes.ContainsKey(SegmentIdKey))
                    {
                        // When control point features lie under the tap, the closest feature point
                        // is passed only if it is a via point, so an existing via point is moved
                        // instead of a new one being created.
                        if (this.AreControlPointFeaturesInTappedRectangle(position))
                        {
                            var closestFeaturePointToTap = this.RidePlanningService.GetClosestFeaturePoint(this.RidePlanningService.InProgressPlannedRide, position);
                            await this.TurnOnControlPointAdjustmentMode(position,
                                tappedFeature.StringAttributes[SegmentIdKey],
                                closestFeaturePointToTap?.Properties.FeatureType == PlannedRideFeatureProperties.FeatureTypes.Viapoint.ToString() ? closestFeaturePointToTap : null);
                            await this.RidePlanningService.ShowStraightSegmentsOnMap(position);
                        }
                        else
                        {
                            await this.TurnOnControlPointAdjustmentMode(position, tappedFeature.StringAttributes[SegmentIdKey]);
                            await this.RidePlanningService.ShowStraightSegmentsOnMap(position);
                        }
                        return true;
                    }
                }

                // Any polyline reaching this point belongs to the in-progress ride, because other
                // polylines returned above. Here it is treated as a tap on empty ground when it
                // carries a trailType attribute.
                if (tappedFeature == null || (tappedFeature is PolylineFeature && !this.TappedPolylineFeatureIsNotATrail(tappedFeature)))
                {
                    await this.TurnOnAdHocPointMode(position, null);
                    return true;
                }
            }

            return await base.MapTapped(position, tappedFeature);
        }

        /// <summary>
        /// Returns null when the map has no tracked-ride lookup function set.
        /// </summary>
        public IEnumerable<string> FindTrackedRideMapFeaturesInMapViewport()
        {
            return Mapbox.GetTrackedRideFeatureIDsInRectFunc?.Invoke();
        }

        /// <summary>
        /// Returns false when the map has no control point hit-test function, so MapTapped then
        /// takes the plain segment branch.
        /// </summary>
        public bool AreControlPointFeaturesInTappedRectangle(ILatLon position)
        {
            if (this.Mapbox.AreControlPointFeaturesInRectFunc == null)
            {
                return false;
            }
            return this.Mapbox.AreControlPointFeaturesInRectFunc(position);
        }

        /// <summary>
        /// A polyline counts as a trail only when it carries a "trailType" attribute.
        /// </summary>
        public bool TappedPolylineFeatureIsNotATrail(MapFeature tappedFeature)
        {
            return !tappedFeature.StringAttributes.ContainsKey("trailType");
        }

        /// <summary>
        /// Substring match: true when the in-progress ride's GuidKey appears anywhere in the
        /// feature id.
        /// </summary>
        public bool TappedPolylineFeatureIsTheInProgressPlannedRide(MapFeature tappedFeature)
        {
            return tappedFeature.FeatureId.Contains(this.RidePlanningService.InProgressPlannedRide.GuidKey);
        }

        /// <summary>
        /// Only PlannedRide models are shown. The feed item is stored even when models is null, so
        /// a later ShowDrawer can still open the activity item drawer. The returned task completes
        /// synchronously, so it is not awaited.
        /// </summary>
        public override void ShowActivityFeedItem(ActivityFeedItem feedItem, IEnumerable<ModelBase> models = null)
        {
            if (!AreMessagesEnabled)
            {
                return;
            }

            if (models != null)
            {
                this.ShowActivityFeedItemContent(models.OfType<PlannedRide>());
            }

            this.activityFeedItem = feedItem;
        }

        protected ILatLon GetActiveControlPoint => this.activeControlPoint;

        /// <summary>
        /// Setting ShouldTemporarilyShowOnMap makes EntityToFeatures draw the ride even when
        /// ShouldShowOnMap is false. The update message lets listeners redraw it.
        /// </summary>
        protected override void OnMyEntitySelected(PlannedRide entity)
        {
            if (entity != null)
            {
                entity.ShouldTemporarilyShowOnMap = true;
                EventHub.Publish(new ModelUpdatedMessage<PlannedRide>(entity));
            }
        }

        /// <summary>
        /// Fire-and-forget on a background thread. It loads the ride with its features and fits the
        /// camera to all of its coordinates. If the ride, the coordinate set or the bounds are
        /// invalid, the camera is left as it is.
        /// </summary>
        protected override void LocateMyEntity(PlannedRide entity)
        {
            this.threadHelper.InvokeOnBackgroundThread(async () =>
            {
                var plannedRide = await this.GetPlannedRideWithFeatures(entity.Guid.ToString());
                if (plannedRide != null)
                {
                    var positions = plannedRide.FeatureCollection.AllLatLons;
                    if (positions.IsValidSet())
                    {
                        var bounds = new Bounds(positions);
                        if (bounds.IsValid)
                        {
                            this.Mapbox.KeyTargetCamera = CameraUpdate.FitBounds(bounds, 0.3);
                        }
                    }
                }
            }).Forget();
        }

        /// <summary>
        /// Builds the features for one ride. A null ride, or one flagged neither to show nor to
        /// temporarily show, yields an empty list. Point features use the ride's GuidKey plus a
        /// suffix: "a" for the start, 1..n for waypoints and v1..vn for via points. The merged
        /// route polylines use letters from "b" on.
        /// </summary>
        protected override async Task<IEnumerable<MapFeature>> EntityToFeatures(PlannedRide ride)
        {
            if (ride == null || (!ride.ShouldShowOnMap && !ride.ShouldTemporarilyShowOnMap))
            {
                return new List<MapFeature>();
            }

            var features = new List<MapFeature>();

            var startPointFeature = new PointFeature(ride.GuidKey, "a") { Coordinate = ride.GeoCoordinate };
            startPointFeature.StringAttributes.Add("stop", "A");
            if (ride.Color != null)
            {
                startPointFeature.StringAttributes["color"] = ride.Color.Value.ToColorString();
            }
            features.Add(startPointFeature);


            // The stop counter advances even for waypoints skipped because their geometry is not a
            // point. With three waypoints where the second is skipped, the features "1" and "3"
            // are produced, so numbers follow positions in the collection.
            var currentStopNumber = 1;
            var waypointFeatures = ride.FeatureCollection?.Waypoints;
            if (waypointFeatures != null && waypointFeatures.Any())
            {
                foreach (var wpFeature in waypointFeatures)
                {
                    var feature = new PointFeature(ride.GuidKey, currentStopNumber.ToString());
                    feature.StringAttributes.Add("stopNumber", currentStopNumber.ToString());

                    if (wpFeature?.Geometry is PlannedRidePointGeometry wpPointGeometry)
                    {
                        feature.Coordinate = wpPointGeometry.Coordinate;
                        if (ride.Color != null)
                        {
                            feature.StringAttributes["color"] = ride.Color.Value.ToColorString();
                        }
                        features.Add(feature);
                    }
                    currentStopNumber++;
                }
            }

            // Via points follow the same numbering rule as waypoints but carry no stop number
            // attribute.
            var currentControlPointNumber = 1;
            var viapointFeatures = ride.FeatureCollection?.Viapoints;

            if (viapointFeatures != null && viapointFeatures.Any())
            {
                foreach (var viaPointFeature in viapointFeatures)
                {
                    var viaPointMapFeature = new PointFeature(ride.GuidKey, $"v{currentControlPointNumber}");

                    if (viaPointFeature?.Geometry is PlannedRidePointGeometry wpViaGeometry)
                    {
                        viaPointMapFeature.Coordinate = wpViaGeometry.Coordinate;
                        if (ride.Color != null)
                        {
                            viaPointMapFeature.StringAttributes["color"] = ride.Color.Value.ToColorString();
                        }
                        features.Add(viaPointMapFeature);
                    }

                    currentControlPointNumber++;
                }
            }

            // Reuses cached polylines only if an entry exists and the ride's lat/lon count equals
            // the total coordinate count of the cached polylines. A null FeatureCollection turns
            // the left side into null, which never equals a count, so it always rebuilds.
            if (!(this.cachedRideDetails.TryGetValue(ride.Guid, out var polyLineFeatures) &&
                ride.FeatureCollection?.AllLatLons.Count() == polyLineFeatures.SelectMany(a => a.Coordinates).Count()))
            {
                polyLineFeatures = new List<PolylineFeature>();
                this.cachedRideDetails[ride.Guid] = polyLineFeatures;

                // A ride without a feature collection is loaded with its features first. If that
                // load returns null, the cache holds an empty list for this Guid.
                var updatedRide = ride.FeatureCollection == null ? await this.GetPlannedRideWithFeatures(ride.Guid.ToString()) : ride;

                polyLineFeatures.Clear();
                //// RouteSegment or PlannedTrack
                if (updatedRide != null)
                {
                    var distinctFeatures = this.RouteSegmentsToFeatures(updatedRide.GuidKey, updatedRide.FeatureCollection.RouteSegmentsOrPlannedTrackWithGeometry, ride?.Color);
                    polyLineFeatures.AddRange(distinctFeatures);
                }

                this.cachedRideDetails[ride.Guid] = polyLineFeatures;
            }

            features.AddRange(polyLineFeatures);

            // Preview routes are flattened from all preview segments and converted with their own
            // suffix sequence starting at "b". When a ride has no preview,
            // currentRoutePreviewSegmentFeatures keeps the value from an earlier call.
            if (ride.RouteSegmentPreview?.RouteSegments != null)
            {
                var previewRoutes = ride.RouteSegmentPreview.RouteSegments.SelectMany(a => a.Routes);
                var previewFeatures = this.RouteSegmentsToFeatures(ride.GuidKey, previewRoutes, ride?.Color);
                features.AddRange(previewFeatures);
                this.currentRoutePreviewSegmentFeatures = previewFeatures.OfType<PolylineFeature>();
            }

            this.currentRouteSegmentFeatures = features.OfType<PolylineFeature>();

            return features;
        }

        /// <summary>
        /// The parameter shadows the field of the same name. In planning mode only the in-progress
        /// ride is displayed. Otherwise shared, activity-feed and repository rides are combined.
        /// </summary>
        void SetModelsForDisplay(IRepositoryFeed<PlannedRide> repositoryFeed)
        {
            if (this.ridePlanningService.IsInRidePlanningMode)
            {
                this.Models = new MultiSourceObservableCollection<PlannedRide>(this.inProgressPlannedRides);
            }
            else
            {
                this.Models = new MultiSourceObservableCollection<PlannedRide>(this.externalSharePlannedRides, this.activityFeedPlannedRides, repositoryFeed.Entities);
            }
        }

        /// <summary>
        /// Merges runs of consecutive segments into polylines. A run continues while the
        /// SegmentType matches and the previous last coordinate equals the next first coordinate.
        /// For example, S1 X[p1,p2], S2 X[p2,p3] and S3 Y[p3,p4] give "b" [p1,p2,p3] with segmentId
        /// "id1,id2" and then "c" [p3,p4]. Empty input returns an empty list.
        /// </summary>
        List<PolylineFeature> RouteSegmentsToFeatures(string guidKey, IEnumerable<PlannedRideFeature> routeSegments, EntityColor? color)
        {
            var features = new List<PolylineFeature>();
            // Starts at 'b' because the start point feature already uses "a". It is incremented
            // once per emitted polyline.
            char layerNameSuffix = 'b';

            IEnumerator<PlannedRideFeature> iterator = routeSegments.GetEnumerator();
            if (!iterator.MoveNext())
            {
                return features;
            }

            // curFeature always holds the segment that starts the next polyline. The inner loop's
            // finally advances it to the last segment it read.
            PlannedRideFeature curFeature = iterator.Current;
            bool isEndOfSegmentsReached = false;

            while (!isEndOfSegmentsReached)
            {
                // Create the MapFeature
                var feature = new PolylineFeature(guidKey, layerNameSuffix.ToString());

                if (color.HasValue)
                {
                    feature.StringAttributes["color"] = color.HasValue ? color.Value.ToColorString() : null;
                }

                if (this.RidePlanningService.IsInRidePlanningMode)
                {
                    // set the default to false for this spinner animation marker
                    feature.StringAttributes.Add(WaitSpinnerLayerPropertyName, false.ToString());
                }

                if (curFeature.Properties.FeatureType == PlannedRideFeatureProperties.FeatureTypes.RouteSegment.ToString())
                {
                    feature.StringAttributes["segmentType"] = ((PlannedRideFeatureSegmentProperties)curFeature.Properties).SegmentType;

                    // for planned trails, make id explicit
                    if (curFeature.Properties.Id == Guid.Empty)
                    {
                        curFeature.Properties.Id = Guid.NewGuid();
                    }

                    feature.StringAttributes[SegmentIdKey] = curFeature.Properties.Id.ToString();
                }

                feature.Coordinates.Clear();

                // The geometry of each run start is cast to line-string geometry outside the try,
                // so a feature without line-string geometry ends the whole conversion with an
                // exception.
                foreach (var c in ((PlannedRideLineStringGeometry)curFeature.Geometry).Coordinates)
                {
                    feature.Coordinates.Add(c);
                }

                while (true)
                {
                    if (!iterator.MoveNext())
                    {
                        isEndOfSegmentsReached = true;
                        break;
                    }

                    var feature2 = iterator.Current;
                    try
                    {
                        // Do not merge route segments of different types
                        if (((PlannedRideFeatureSegmentProperties)curFeature.Properties).SegmentType !=
                            ((PlannedRideFeatureSegmentProperties)feature2.Properties).SegmentType)
                        {
                            break;
                        }

                        // Check if we already have a point in common
                        if (((PlannedRideLineStringGeometry)curFeature.Geometry).Coordinates.Last().Equals(
                            ((PlannedRideLineStringGeometry)feature2.Geometry).Coordinates.First()))
                        {
                            // We already have that point in common, probably not intended to draw twice
                            bool first = true;
                            foreach (var c in ((PlannedRideLineStringGeometry)feature2.Geometry).Coordinates)
                            {
                                if (first)
                                {
                                    first = false;
                                }
                                else
                                {
                                    feature.Coordinates.Add(c);
                                }
                            }

                            // extend segment id
                            feature.StringAttributes[SegmentIdKey] = feature.StringAttributes[SegmentIdKey] + "," + feature2.Properties.Id.ToString();
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Log().Error(ex);
                        break;
                    }
                    finally
                    {
                        curFeature = feature2;
                    }
                }

                features.Add(feature);
                layerNameSuffix++;
            }

            return features;
        }

        void RepositoryChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
            }
        }

        /// <summary>
        /// Reacts only to CurrentCamera changes during control point or ad hoc adjustment. The
        /// regulator limits how often straight segments are redrawn. Stopping and starting the
        /// timer resets its interval, so the settle callback fires 500 ms after the last move.
        /// </summary>
        void MapViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentCamera")
            {
                if (this.RidePlanningService.IsInControlPointAdjustmentMode || this.RidePlanningService.IsInAdhocAdjustmentMode)
                {
                    var camera = this.Mapbox.CurrentCamera;

                    if (camera == null)
                    {
                        return;
                    }

                    if (this.mapRefreshRegulator.ShouldUpdateMap(camera.Center, camera.Zoom, camera.Tilt))
                    {
                        this.OnMapCurrentCameraMoved(camera);
                    }

                    if (!this.mapSettledTimer.Enabled)
                    {
                        this.mapSettledTimer.Start();
                    }
                    else
                    {
                        this.mapSettledTimer.Stop();
                        this.mapSettledTimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Fills the service's request with the ids of tracked-ride features in the current
        /// viewport.
        /// </summary>
        void RidePlanningService_OnUserTrackedRideFeaturesRequested(object sender, TrackedRideFeaturesEventArgs eventArgs)
        {
            eventArgs.UserTrackedRideFeatureIDs = this.FindTrackedRideMapFeaturesInMapViewport();
        }

        /// <summary>
        /// Marks the preview polylines as waiting and adds the spinner animator to the map. The
        /// stop handler reverses both steps.
        /// </summary>
        void RidePlanningService_OnStartGroundGuidanceSpinnerAnimation(object sender, EventArgs e)
        {
            this.SetWaitSpinnerVisibilityOnPreviewSegments(true);
            this.Mapbox.AddLayerAnimator(LayerAnimationsFactory.CreateGroundGuidanceSpinnerAnimation());
        }

        void RidePlanningService_OnStopGroundGuidanceSpinnerAnimation(object sender, EventArgs e)
        {
            this.SetWaitSpinnerVisibilityOnPreviewSegments(false);
            this.Mapbox.RemoveLayerAnimator(GroundGuidanceSpinnerAnimationKey);
        }

        /// <summary>
        /// Marshals through the thread helper, because the recolor touches map features and
        /// publishes a message.
        /// </summary>
        void RidePlanningService_OnPlannedRideChangedColor(object sender, EntityColor e)
        {
            threadHelper.BeginInvoke(new Action(() =>
            {
                this.SetPlannedRideColor(e);
            }));
        }

        /// <summary>
        /// Prefers a shared ride with a non-empty feature collection, because shared rides may not
        /// exist in the repository. Otherwise it loads from the repository and fetches features
        /// when they are missing. A null result means neither source had the ride.
        /// </summary>
        async Task<PlannedRide> GetPlannedRideWithFeatures(string id)
        {
            var ride = this.externalSharePlannedRides.FirstOrDefault(r => r.GuidKey == id && (r.FeatureCollection?.Count ?? 0) > 0);

            if (ride != null)
            {
                return ride;
            }

            ride = await this.Repository.Get(id);

            if (ride != null && ride.FeatureCollection == null)
            {
                var features = await ((IPlannedRideRepository)this.Repository).GetPlannedRideFeatures(ride);
                ride.FeatureCollection = features;
            }

            return ride;
        }

        /// <summary>
        /// In planning mode the control point layer selector is added before selection is enabled,
        /// so it is in place when EnableSelection runs.
        /// </summary>
        async Task EnableSelectionForLayers()
        {
            if (RidePlanningService.IsInRidePlanningMode)
            {
                var controlPointLayerSelector = LayerSelector.IdStartsWith(SelectedControlPointLayerPattern);
                this.OnlySelectedLayers.Add(controlPointLayerSelector);
            }

            await this.EnableSelection(this.Models, RootLayerName, RootOffTrailLayerName);
        }

        /// <summary>
        /// Does nothing while the overlay is hidden. The camera center is captured before the
        /// background hop, so the redraw uses this move's center.
        /// </summary>
        void OnMapCurrentCameraMoved(CameraState camera)
        {
            if (!this.SelectableOverlay.IsVisible || camera == null)
            {
                return;
            }

            var controlPointMarkerPosition = camera.Center;

            this.threadHelper.InvokeOnBackgroundThread(async () =>
              {
                  await this.RidePlanningService.ShowStraightSegmentsOnMap(controlPointMarkerPosition);
              }).Forget();
        }

        /// <summary>
        /// Proceeds only if the service accepts control point mode. The active point is the via
        /// point's own coordinate, or the tap position passed through RoundCoordinate. The camera
        /// is panned and awaited before the marker is shown and the drawer opens. The drawer gets
        /// the feature when there is one, and the position otherwise.
        /// </summary>
        async Task TurnOnControlPointAdjustmentMode(ILatLon position, string segmentId, PlannedRideFeature feature = null)
        {
            if (this.RidePlanningService.TurnOnControlPointMode(position, feature, segmentId))
            {
                activeControlPoint = feature != null ?
                    ((PlannedRidePointGeometry)feature.Geometry).Coordinate :
                    new GeoCoordinate(
                        (position?.Latitude.RoundCoordinate()).Value,
                        (position?.Longitude.RoundCoordinate()).Value);

                await this.GentlyPanCameraToCoordinate(activeControlPoint, true);

                this.EventHub.Publish(new SetLocationMarkerMessage(
                    SetLocationMarkerType.RidePlanningControlPoint,
                    SetLocationMarkerMessageType.SetImageAndShow,
                    -20,
                    this.GetType().Name,
                    null));

                if (feature != null)
                {
                    var drawerArgs = new PlannedRideDrawerArguments()
                    {
                        Id = "controlPointPrecisionMode",
                        SummaryViewType = RidePlanningSummaryViewType.ControlPoint,
                        PlannedRideFeature = feature,
                        IsFeatureInPlannedRide = true
                    };

                    this.ShowDrawer<RidePlanningDrawerViewModel>(drawerArgs);
                }
                else
                {
                    var drawerArgs = new PlannedRideDrawerArguments()
                    {
                        Id = "controlPointPrecisionMode",
                        SummaryViewType = RidePlanningSummaryViewType.ControlPoint,
                        Position = activeControlPoint,
                        IsFeatureInPlannedRide = false
                    };

                    this.ShowDrawer<RidePlanningDrawerViewModel>(drawerArgs);
                }
            }
        }

        /// <summary>
        /// Pans and waits, shows the marker labelled with the next stop number, opens the ad hoc
        /// drawer, and only then sets IsInAdhocAdjustmentMode. From that point MapTapped stops
        /// routing taps into ad hoc mode.
        /// </summary>
        async Task TurnOnAdHocPointMode(ILatLon position, ModelWithLocation location = null)
        {
            var drawerArgs = new PlannedRideDrawerArguments()
            {
                SummaryViewType = RidePlanningSummaryViewType.AdHoc,
                Position = position,
                Id = "adhocPointMode",
                Model = location
            };

            await this.GentlyPanCameraToCoordinate(position, true);

            var nextStopNumber = this.RidePlanningService.GetNextStopNumber();

            EventHub.Publish(new SetLocationMarkerMessage(
                            SetLocationMarkerType.RidePlanningControlPoint,
                            SetLocationMarkerMessageType.SetImageAndShow,
                            -20,
                            this.GetType().Name,
                            nextStopNumber.ToString()));

            this.ShowDrawer<RidePlanningDrawerViewModel>(drawerArgs);
            this.RidePlanningService.IsInAdhocAdjustmentMode = true;
        }

        /// <summary>
        /// An invalid position leaves the camera alone and returns without delay. With
        /// includeDelay, the task completes after the pan animation length.
        /// </summary>
        async Task GentlyPanCameraToCoordinate(ILatLon position, bool includeDelay = false)
        {
            if (position.IsValid())
            {
                this.Mapbox.FineTargetCamera = new CameraUpdate
                {
                    Center = position,
                    Tilt = 0,
                    AnimationTime = PanCameraToCoordinateAnimationLengthInMs
                };

                if (includeDelay)
                {
                    await Task.Delay(PanCameraToCoordinateAnimationLengthInMs);
                }
            }
        }

        /// <summary>
        /// Timer callbacks arrive on a thread-pool thread, so the settle handling is dispatched
        /// through the thread helper.
        /// </summary>
        void MapSettledTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            threadHelper.BeginInvoke(new Action(() =>
            {
                this.OnCameraChangesSettled(this.Mapbox.CurrentCamera);
            }));
        }

        /// <summary>
        /// Requests a ground guidance route to the camera center only when an in-progress ride
        /// exists and has at least one waypoint. A null feature collection makes the check not
        /// equal to true, so nothing is published.
        /// </summary>
        void OnCameraChangesSettled(CameraState camera)
        {
            if (this.RidePlanningService.InProgressPlannedRide == null)
            {
                return;
            }

            if (this.RidePlanningService.InProgressPlannedRide.FeatureCollection?.Waypoints.Any() == true)
            {
                this.EventHub.Publish(new UpdateGroundGuidanceRouteMessage(camera.Center));
            }
        }

        /// <summary>
        /// RefreshAttributes is called after each change so the map picks up the new spinner value.
        /// </summary>
        void SetWaitSpinnerVisibilityOnPreviewSegments(bool isVisible)
        {
            if (this.currentRoutePreviewSegmentFeatures != null)
            {
                foreach (var f in this.currentRoutePreviewSegmentFeatures)
                {
                    f.StringAttributes[WaitSpinnerLayerPropertyName] = isVisible.ToString();
                    f.RefreshAttributes();
                }
            }
        }

        /// <summary>
        /// Recolors every polyline from the latest EntityToFeatures call, then publishes a color
        /// change for the location marker.
        /// </summary>
        void SetPlannedRideColor(EntityColor entityColor)
        {
            if (this.currentRouteSegmentFeatures != null)
            {
                foreach (var f in this.currentRouteSegmentFeatures)
                {
                    f.StringAttributes["color"] = entityColor.ToColorString();
                    f.RefreshAttributes();
                }
            }

            this.EventHub.Publish(new SetLocationMarkerMessage(
                                  SetLocationMarkerMessageType.ChangeColor,
                                  entityColor));
        }

        /// <summary>
        /// Looks for the overlay named "PlannedRide" and sets the opacity on layers whose pattern
        /// text contains "Unselected". If the overlay is missing or is not a vector overlay,
        /// nothing changes.
        /// </summary>
        void SetOpacityForUnselectedPlannedRides()
        {
            var overlay = this.Mapbox.Overlays?
                .Where(o => o.Name == "PlannedRide").FirstOrDefault() as VectorMapOverlay;

            var layerSelectors = overlay?.Layers?.Where(l => l.Pattern.ToString().Contains("Unselected"));

            if (layerSelectors != null)
            {
                foreach (var l in layerSelectors)
                {
                    l.AllOffRoadTrailLayerLineOpacity = OpacityForOtherPlannedRides;
                }
            }
        }
    }
}
