/*
 * Shows public waypoints near the visible map area as selectable points and opens a drawer for the
 * one the user picks. Camera changes on the map are debounced, and then OnCameraMoved fetches
 * waypoints for the visible bounds from the waypoint service. Those waypoints are trimmed to a
 * padded box and put into publicWaypoints, which Initialize handed to the selection overlay.
 * EntityToFeatures turns each waypoint into a map point, but only if it lists the current ride
 * type. A ride type change re-sets the same collection so that filter is applied again. Zooming
 * out to the service's minimum zoom or below empties the collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading.Tasks;

using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map.Mapbox;
using Units = DalleVik.Portable.Models.Units;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Common.Events;

using Splat;

namespace DalleVik.Portable.PageModels
{
    public class PublicWaypointMapPlugin : SwitchableSelectableMapPlugin<PublicWaypoint>, IMapPluginWithShowOnMapSwitch
    {
        /// <summary>
        /// Public because other code reads the same attribute name off map features.
        /// </summary>
        public const string EntityColorField = "color";
        /// <summary>
        /// Attribute key on each point feature; EntityToFeatures fills it with the waypoint's map
        /// type.
        /// </summary>
        const string EntityTypeField = "type";
        const string PublicWaypointMenuIcon = "DalleVik.Portable.Resources.ShowPointsOfInterest.png";
        const string PublicWaypointLayerSelector = "waypointsPublic";

        #region Members
        /// <summary>
        /// The single collection given to EnableSelection; every later change to it goes through
        /// Set or Clear so the overlay sees the changes.
        /// </summary>
        private readonly ObservableCollectionEx<PublicWaypoint> publicWaypoints;
        private readonly IFeatureService featureService;
        /// <summary>
        /// Coalesces bursts of camera changes into one OnCameraMoved call, using a delay argument
        /// of 500.
        /// </summary>
        private readonly Debouncer<CameraState> debounceMapUpdate;
        /// <summary>
        /// Asked before each fetch whether the camera centre and zoom have changed enough to
        /// justify a new request.
        /// </summary>
        private readonly MapRefreshRegulator mapRefreshRegulator;
        private readonly IConfigurationService configurationService;
        private readonly IPublicWaypointService publicWaypointsService;
        private readonly IRideTypeService rideTypeService;
        #endregion

        #region Constructor

        public PublicWaypointMapPlugin(IConfigurationService configurationService,
                                       IRideTypeService rideTypeService,
                                       IFeatureService featureService,
                                       IThreadInvocationHelper threadHelper,
                                       IPublicWaypointService publicWaypointsService,
                                       IEventHub eventHub,
                                       Func<IRepository<PublicWaypoint>> repositoryGetter,
                                       IRidePlanningService ridePlanningService)
            : base(eventHub, repositoryGetter, ridePlanningService, threadHelper)
        {
            this.configurationService = configurationService;
            this.featureService = featureService;
            this.publicWaypointsService = publicWaypointsService;
            this.rideTypeService = rideTypeService;
            debounceMapUpdate = new Debouncer<CameraState>(OnCameraMoved, 500, threadHelper);
            mapRefreshRegulator = new MapRefreshRegulator();

            publicWaypoints = new ObservableCollectionEx<PublicWaypoint>();
        }

        #endregion

        #region IMapMenuItemPlugin

        public string MenuItemID => "btnPublicPOIToggle";

        public bool IsMenuItemWithNavigation => false;

        public string MenuItemDescription => StringResources.PointsOfInterestText;

        public string MenuItemIcon => PublicWaypointMenuIcon;

        public MapOverlay SwitchableOverlay => this.SelectableOverlay;

        #endregion

        public override bool IsEnabled => featureService.IsPublicWaypointsEnabled();

        public int GroupSection => 3;

        public override async Task Initialize(MapViewModel map)
        {
            await base.Initialize(map);
            // Selection must be enabled before the persisted switch state is applied, because
            // SwitchableOverlay is SelectableOverlay and is set up by EnableSelection.
            await this.EnableSelection(publicWaypoints, PublicWaypointLayerSelector);
            await this.EnablePersistedShowOnMap(configurationService, "IsPublicWaypointsLayerEnabled");
            // Both handlers are attached only after the overlay exists, since each of them ends up
            // touching publicWaypoints or SelectableOverlay.
            map.PropertyChanged += Map_PropertyChanged;
            rideTypeService.RideTypeChanged += RideTypeService_RideTypeChanged;

            // Public waypoints are always shown once the plugin is initialized;
            // their visibility state is not persisted.
            SwitchableOverlay.IsVisible = true;
        }

        public override Task ShowDrawer(object parameter)
        {
            // In ride planning mode the waypoint is wrapped in planning drawer arguments so it can
            // be added to the planned ride; otherwise the plain waypoint drawer receives it
            // unwrapped.
            if (RidePlanningService.IsInRidePlanningMode)
            {
                var arguments = new PlannedRideDrawerArguments()
                {
                    Model = parameter
                };
                this.ShowDrawer<RidePlanningDrawerViewModel>(arguments);
            }
            else
            {
                this.ShowDrawer<PublicWaypointDrawerViewModel>(parameter);
            }
            return Task.CompletedTask;
        }

        protected override bool IsThisPluginOverlay(string overlayName)
        {
            // Also claims the overlay named "PublicWaypointSearch", so selections there are
            // handled by this plugin as well.
            return base.IsThisPluginOverlay(overlayName) || overlayName == "PublicWaypointSearch";
        }

        protected override Task<IEnumerable<MapFeature>> EntityToFeatures(PublicWaypoint entity)
        {
            // A waypoint with no ride types, or with types that do not include the current one,
            // becomes no feature at all, so it drops off the map without being removed from the
            // collection.
            if (entity?.RideTypes == null || (entity?.RideTypes != null && !entity.RideTypes.Contains(rideTypeService.CurrentRideType)))
            {
                // Working around a bug in asp.net serializing of forms post, we need at least 1 element in the RideTypes
                // List for it to be created on the server -- but we don't want it to be shown on the map if it has no types.
                return Task.FromResult(new MapFeature[] { }.AsEnumerable());
            }
            var feature = new PointFeature(entity.GuidKey)
            {
                Coordinate = entity.GeoCoordinate
            };
            // Only the type attribute is set; the point's id is the waypoint's GuidKey, which ties
            // map selections back to the entity.
            feature.StringAttributes[EntityTypeField] = entity.ToMapboxType();
            return Task.FromResult(new MapFeature[] { feature }.AsEnumerable());
        }

        protected override void LocateMyEntity(PublicWaypoint entity)
        {
            // An invalid coordinate leaves the camera where it is.
            if (entity.GeoCoordinate.IsValid())
            {
                Mapbox.KeyTargetCamera = CameraUpdate.LookAt(entity.GeoCoordinate, 12, 0, 0);
            }
        }

        /// <summary>
        /// Keeps only waypoints inside the visible bounds grown by a margin of one tenth of the top
        /// edge's length. For example, a 20 km wide view gets a 2 km margin, so points just off
        /// screen stay loaded while panning.
        /// </summary>
        protected IEnumerable<PublicWaypoint> FilterPublicWaypoints(IEnumerable<PublicWaypoint> publicWaypoints, Bounds bounds)
        {
            var distance = bounds.TopLeft.DistanceTo(bounds.TopRight);
            var padding = distance * 0.1;
            var boundsWithPadding = new Bounds(bounds, (Units.Distance)padding);
            return publicWaypoints.Where(x => boundsWithPadding.Contains(new Position(x.GeoCoordinate)));
        }

        #region Event Handlers
        void RideTypeService_RideTypeChanged(object sender, AppSku e)
        {
            // ToList copies the current items before Set replaces the contents, so the collection
            // is not read while it is being changed. Re-setting the same waypoints makes them be
            // converted again under the new ride type filter.
            this.publicWaypoints.Set(publicWaypoints.ToList());
        }

        void Map_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Camera changes made while an animation runs are ignored; only the settled camera is
            // debounced.
            if (e.PropertyName == nameof(MapViewModel.CurrentCamera) && !Mapbox.CurrentCamera.IsAnimating)
                debounceMapUpdate.Invoke(Mapbox.CurrentCamera);
        }

        async Task OnCameraMoved(CameraState camera)
        {
            // While the overlay is hidden, no fetch is made and the current points are left as
            // they are.
            if (!SelectableOverlay.IsVisible || camera == null)
                return;

            try
            {
                var zoom = camera.Zoom;
                var bounds = camera.VisibleBounds;
                // The zoom must be strictly above the service's minimum; at the minimum or below,
                // or with no bounds, the collection is cleared instead.
                if (zoom > publicWaypointsService.MinimumVisibleZoom && bounds != null)
                {
                    bool shouldUpdate = mapRefreshRegulator.ShouldUpdateMap(bounds.Center, zoom);
                    // When the regulator sees too little change, the earlier results stay in place
                    // and no request is sent.
                    if (!shouldUpdate)
                    {
                        return;
                    }

                    var visiblePoints = await publicWaypointsService.GetWaypoints(bounds);
                    var visiblePublicWaypoints = FilterPublicWaypoints(visiblePoints, bounds);
                    // Set replaces the whole collection, so waypoints outside the new view leave
                    // the map.
                    this.publicWaypoints.Set(visiblePublicWaypoints.ToList());
                }
                else
                {
                    this.publicWaypoints.Clear();
                }
            }
            catch(NetworkUnreachableException)
            {
                // ignore this. don't bother showing the user anything. if they want to be
                // informed of these situations, we should have a config setting.
            }
            catch (Exception e)
            {
                // Any other failure is only logged, and the collection keeps its previous
                // contents.
                this.Log().Warn("Unable to get public waypoints -- PublicWaypointMapPlugin.OnCameraMoved", e);
            }
        }
        #endregion
    }
}
