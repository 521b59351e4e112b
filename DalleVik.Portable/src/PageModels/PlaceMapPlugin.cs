/*
 * Keeps a layer of nearby places of interest on the map, refilling it from the place service as
 * the camera settles. Camera changes from the map view model and visibility changes of the overlay
 * both go through a debouncer into OnCameraChangesSettled. That method skips work while the layer
 * is hidden or while the center is within 1000 m of the last successful request; otherwise it
 * replaces the shared pois collection with the service's results. A located POI is added to that
 * collection, centered on and kept across later refreshes. An event hub message can switch the
 * layer, and its subscription is released in CleanUp.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.ComponentModel;

using Acr.UserDialogs;
using Splat;

using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.Messages;

namespace DalleVik.Portable.PageModels
{
    public class PlaceMapPlugin : SwitchableSelectableMapPlugin<PointOfInterest>, IEnableLogger,
                                  IMapPluginWithShowOnMapSwitch, IMapPluginWithSwitch, IMapMenuItemPlugin
    {
        public const string RootLayerName = "pois";
        /// <summary>
        /// This is the minimum distance in meters the center must move from the last successful
        /// request before a new request is made.
        /// </summary>
        public const double MetersBetweenPoiRequests = 1000.0;   // meters

        /// <summary>
        /// It starts at 0,0, so the first settled camera triggers a request unless it lies within
        /// 1000 m of that point.
        /// </summary>
        private ILatLon positionOfLastShowPOIRequest = new GeoCoordinate(0.0, 0.0);

        /// <summary>
        /// This is the collection handed to selection in Initialize, and it is replaced wholesale
        /// on each successful refresh.
        /// </summary>
        private readonly ObservableCollectionEx<PointOfInterest> pois;

        private readonly IPlaceServiceClient placeServiceClient;

        private readonly IUserDialogs dialogService;

        private readonly IConfigurationService configurationService;

        private readonly Debouncer<CameraState> debounceMapUpdate;

        private PointOfInterest lastLocatedEntity = null;

        private object mapGasToggledMessageToken;

        public PlaceMapPlugin(IPlaceServiceClient placeServiceClient,
                              IConfigurationService configurationService,
                              IThreadInvocationHelper threadHelper,
                              IUserDialogs dialogService,
                              IEventHub eventHub,
                              IRidePlanningService ridePlanningService,
                              Func<IRepository<PointOfInterest>> repositoryGetter)
            : base(eventHub, repositoryGetter, ridePlanningService, threadHelper)
        {
            this.placeServiceClient = placeServiceClient;
            this.dialogService = dialogService;
            this.configurationService = configurationService;
            this.pois = new ObservableCollectionEx<PointOfInterest>();
            // Camera updates pass through this debouncer, with a delay value of 500, before
            // OnCameraChangesSettled runs.
            this.debounceMapUpdate = new Debouncer<CameraState>(this.OnCameraChangesSettled, 500, threadHelper);
            // The returned token is kept so CleanUp can unsubscribe. The message sets the layer
            // switch directly.
            this.mapGasToggledMessageToken = eventHub.Subscribe<MapGasToggledMessage>(msg =>
            {
                this.SwitchOn = msg.Toggled;
            });
        }

        public string MenuItemID => "btnPOIToggle";

        public bool IsMenuItemWithNavigation => false;

        #region Implementation of IMapMenuItemPlugin

        public string MenuItemDescription => StringResources.ServicesText;

        public string MenuItemIcon => "DalleVik.Portable.Resources.ShowPoi.png";

        #endregion

        public MapOverlay SwitchableOverlay => this.SelectableOverlay;

        public int GroupSection => 3;

        #region Overrides of OverlayMapPlugin

        public override async Task Initialize(MapViewModel map)
        {
            await base.Initialize(map);

            await this.EnableSelection(this.pois, RootLayerName);

            await this.EnablePersistedShowOnMap(this.configurationService, "IsServicesLayerEnabled");

            ((INotifyPropertyChanged)map).PropertyChanged += this.Map_PropertyChanged;
        }

        public override void CleanUp()
        {
            base.CleanUp();

            EventHub.Unsubscribe<MapGasToggledMessage>(mapGasToggledMessageToken);
        }

        public override Task ShowDrawer(object parameter)
        {
            if (RidePlanningService.IsInRidePlanningMode)
            {
                var drawerParam = new PlannedRideDrawerArguments() { Model = parameter };
                this.ShowDrawer<RidePlanningDrawerViewModel>(drawerParam);
            }
            else
            {
                this.ShowDrawer<PointOfInterestDrawerViewModel>(parameter);
            }
            return Task.CompletedTask;
        }

        #endregion

        #region Overrides of SelectableMapPlugin<PointOfInterest>

        protected override bool IsThisPluginOverlay(string overlayName)
        {
            // Besides its own layer, the plugin also treats the PoiSearch and GeographySearch
            // overlays as its own.
            return base.IsThisPluginOverlay(overlayName) ||
                overlayName == "PoiSearch" ||
                overlayName == "GeographySearch";
        }

        protected override void OnSelectableOverlayVisibilityChanged(bool visible)
        {
            base.OnSelectableOverlayVisibilityChanged(visible);

            if (visible)
            {//map might have moved while layer was turned off, so recheck for updates when being turned on
                // The debounced refresh still applies the 1000 m check, so turning the layer on
                // without having moved makes no request.
                debounceMapUpdate.Invoke(Mapbox.CurrentCamera);
            }
        }

        protected override void OnMyEntitySelected(PointOfInterest entity)
        {
        }

        /// <summary>
        /// Any failure from the service is logged as a warning and turned into null, as is a null
        /// result.
        /// </summary>
        protected override async Task<PointOfInterest> LoadEntity(string entityId)
        {
            try
            {
                var result = await this.placeServiceClient.Get(entityId);

                if (result == null)
                {
                    return null;
                }

                return result;  // POI (place of interest; restaurant, ATM, mechanic, etc)
            }
            catch (Exception e)
            {
                this.Log().Warn("Failed to retrieve entity with id:" + entityId + ". " + e.Message);

                return null;
            }
        }

        protected override Task<IEnumerable<MapFeature>> EntityToFeatures(PointOfInterest entity)
        {
            var pointFeature = new PointFeature(entity.GuidKey, null)
            {
                Coordinate = entity.GeoCoordinate,
            };
            // The type attribute is lowercase: POIType.Other gives "other", and any other type
            // uses its POITypeString.
            if (entity.POIType == POIType.Other)
                pointFeature.StringAttributes["type"] =
                    POIType.Other.ToString().ToLower();
            else
                pointFeature.StringAttributes["type"] =
                    entity.POITypeString.ToLower();

            // Each POI yields exactly one point feature, keyed by its GuidKey.
            return Task.FromResult(new MapFeature[] {pointFeature}.AsEnumerable());
        }

        /// <summary>
        /// POIs are locatable.  This locates POIs whether they are found queries from user input (POI search)
        /// or tapped on the map.
        /// </summary>
        /// <param name="entity"></param>
        protected override void LocateMyEntity(PointOfInterest entity)
        {
            //Ensure basic validity.
            if (entity != null && entity.GeoCoordinate.IsValid())
            {
                //Adding this "if I was located" result to the visible POIs, even if not otherwise near the map's center.
                //This is done to highlight the result of a search or to a tap.
                //The result set will be cleared when the map pans.
                pois.Add(entity);

                //Move the map to the selected point.
                Mapbox.KeyTargetCamera = CameraUpdate.LookAt(entity.GeoCoordinate);
                // The entity is remembered so each later refresh adds it back if the service
                // results lack it. This is the only place it is set.
                this.lastLocatedEntity = entity;
            }
        }

        #endregion Overrides of SelectableMapPlugin<PointOfInterest>

        private void Map_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MapViewModel.CurrentCamera))
            {//little care taken to filter out map movements that don't require new checks for pois
                // Updates during a camera animation are ignored; only non-animating states are
                // debounced.
                if (!Mapbox.CurrentCamera.IsAnimating)
                {
                    debounceMapUpdate.Invoke(Mapbox.CurrentCamera);
                }
            }
        }

        private async Task OnCameraChangesSettled(CameraState camera)
        {
            // While the layer is hidden no request is made; OnSelectableOverlayVisibilityChanged
            // runs the refresh again when it is shown.
            if (!this.SelectableOverlay.IsVisible)
                return;

            var center = camera.Center;
            // For example, if the last request was made at the center and the map has since panned
            // 800 m, then 800 < 1000 and the method returns early; a pan of 1200 m proceeds.
            if (positionOfLastShowPOIRequest.DistanceTo(center).Meters < MetersBetweenPoiRequests)
            {
                return;
            }

            try
            {
                var boundingBox = camera.VisibleBounds;
                // The radius is the distance from the visible bounds' center to their bottom-right
                // corner, rounded to whole meters, so a 2345.6 m half-diagonal asks for 2346.
                var range = Convert.ToInt32(boundingBox.Center.DistanceTo(boundingBox.BottomRight).Meters);
                var points = await this.placeServiceClient.Get(center.Latitude, center.Longitude, range);

                if (points != null)
                {
                    // The position is recorded only after a non-null answer, so a null result or
                    // an exception lets the next settled camera retry.
                    this.positionOfLastShowPOIRequest = center;

                    var result = points.ToList();

                    // Matching by Guid keeps the located POI only once, adding it only when the
                    // service did not return it.
                    if (this.lastLocatedEntity != null 
                        && !result.Any(p => p.Guid == this.lastLocatedEntity.Guid))
                    {
                        result.Add(this.lastLocatedEntity);
                    }

                    this.pois.Set(result);

                    Dictionary<string, string> attributes = new Dictionary<string, string>();
                    if (pois.Count == 0)
                    {
                        attributes.Add("Result", "No Results");
                    }
                    else
                    {
                        attributes.Add("Result", "Results");
                    }
                    // The result counts as "No Results" only when the final list is empty, which
                    // can happen only if no entity has been located.
                    App.Localytics.TagEvent(AnalyticsEventTags.MapPage.PoiSearch, attributes);
                }
            }
            catch (NetworkUnreachableException)
            {
            }
            catch (Exception ex)
            {
                // An unreachable network is ignored without logging. Every other failure is logged
                // as a warning, and the shown POIs stay as they were.
                this.Log().Warn("Unable to get POIs -- MapPageModel.UpdatePointsOfInterest", ex);
            }
        }
    }
}
