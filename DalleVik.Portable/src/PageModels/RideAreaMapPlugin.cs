/*
 * Shows ride areas (trail systems) as selectable points on a baked map layer and opens a trail
 * system drawer when one is picked. Initialize enables selection on the "rideAreas" layer with no
 * entity collection, so every selection comes from baked features. OnBakedFeatureSelectedFromMap
 * decides whether a feature counts, and ParseBakedData turns it into a TrailSystem. To locate an
 * entity, the camera flies to it and remembers it in selectedTrailSystem. When the flight ends,
 * the trail system data is read from the baked map at that spot and a drawer message is published.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Common.Events;

using Splat;
using Microsoft.Extensions.Hosting;


namespace DalleVik.Portable.PageModels
{
    public class RideAreaMapPlugin : SwitchableSelectableMapPlugin<TrailSystem>, IMapPluginWithShowOnMapSwitch, IMapMenuItemPlugin, IEnableLogger
    {
		/// <summary>
		/// Layer id handed to EnableSelection; selections on this baked layer are routed to this
		/// plugin.
		/// </summary>
		public const string RootLayerName = "rideAreas";

        #region Members
        private readonly IFeatureService featureService;
        private readonly IConfigurationService configurationService;
        private readonly ITrailSystemService trailSystemService;
        /// <summary>
        /// Set by LocateMyEntity and read back by KeyTargetCameraAnimationFinished once the camera
        /// has arrived.
        /// </summary>
        private TrailSystem selectedTrailSystem;
        #endregion

        public RideAreaMapPlugin(IFeatureService featureService, IConfigurationService configurationService,
            IEventHub eventHub,
            Func<IRepository<TrailSystem>> repositoryGetter,
            IRidePlanningService ridePlanningService,
            ITrailSystemService trailSystemService,
            IThreadInvocationHelper threadHelper)
            : base(eventHub, repositoryGetter, ridePlanningService, threadHelper)
        {
            this.featureService = featureService;
            this.configurationService = configurationService;
            this.trailSystemService = trailSystemService;
        }

        public string MenuItemID => "btnRideAreaToggle";

        public bool IsMenuItemWithNavigation => false;

        public string MenuItemDescription => StringResources.RideAreasText;

        public string MenuItemIcon => "DalleVik.Portable.Resources.ShowRideAreas.png";

        public MapOverlay SwitchableOverlay => this.SelectableOverlay;

        public override bool IsEnabled => featureService.IsTrailSystemEnabled();

        public int GroupSection => 3;

        public override async Task Initialize(MapViewModel map)
        {
            await base.Initialize(map);
            var locatorPinLayerSelector = new[]{ RootLayerName };
            // Null entities: nothing is drawn from a collection, and the overlay relies on the
            // baked layer named above.
            await this.EnableSelection(null, locatorPinLayerSelector);
            await this.EnablePersistedShowOnMap(configurationService, "IsRideAreasLayerEnabled");
        }

        public override Task ShowDrawer(object parameter)
        {
			// Built on every call but used only in planning mode; the plain drawer gets the raw
			// parameter.
			var drawerArguments = new PlannedRideDrawerArguments(PlannedRideDrawerArguments.ModelTypes.RideArea)
			{
				SummaryViewType = RidePlanningSummaryViewType.RideArea,
				Model = parameter
			};

    		if (RidePlanningService.IsInRidePlanningMode)
			{
				this.ShowDrawer<RidePlanningDrawerViewModel>(drawerArguments);
			}
            else
            {
				this.ShowDrawer<TrailSystemDrawerViewModel>(parameter);
            }

            // A finished task is returned, since both drawer calls are fired without waiting.
            return Task.FromResult(true);
        }

		protected override bool IsThisPluginOverlay(string overlayName)
		{
			// Also claims the "TrailSystemSearch" overlay, so search results select through this
			// plugin.
			return base.IsThisPluginOverlay(overlayName) || overlayName == "TrailSystemSearch";
		}

        protected override Task<IEnumerable<MapFeature>> EntityToFeatures(TrailSystem entity)
        {
            // Only id and coordinate are set; no attributes are copied onto the point.
            var feature = new PointFeature(entity.GuidKey);
            feature.Coordinate = entity.GeoCoordinate;
            return Task.FromResult(new MapFeature[] { feature }.AsEnumerable());
        }

        protected override bool OnBakedFeatureSelectedFromMap(string guidKey, MapFeature feature)
        {
            // A feature counts as a ride area only if it carries both the "name" and
            // "vehicleClasses" string attributes; anything else returns false.
            if(feature.StringAttributes == null ||
               !feature.StringAttributes.ContainsKey("name") ||
               !feature.StringAttributes.ContainsKey("vehicleClasses"))
            {
                return false;
            }
            return true;
        }

        protected override ModelWithLocation ParseBakedData(MapFeature feature)
        {
            // Placeholder that carries the parse error text; it is returned for any feature that
            // is not a point.
            var trailSystem = new TrailSystem()
            {
                Description = StringResources.TrailSystemParseErrorMessage
            };

            if (feature is PointFeature pointFeature)
            {
                // The service does the attribute parsing; a null result is logged below and
                // swapped for a new placeholder, so callers never get null.
                trailSystem = trailSystemService.ToTrailSystem(pointFeature);
                if(trailSystem == null)
                {
                    this.Log().Error($"Error parsing StringAttributes for trail system: {feature?.FeatureId}.");
                    trailSystem = new TrailSystem()
                    {
                        Description = StringResources.TrailSystemParseErrorMessage
                    };
                }
            }

            return trailSystem;
        }

		protected override void LocateMyEntity(TrailSystem entity)
        {
            // An invalid coordinate leaves both the camera and selectedTrailSystem unchanged.
            if (entity.GeoCoordinate.IsValid())
            {
                selectedTrailSystem = entity;
                var keyTargetCameraUpdate = CameraUpdate.LookAt(entity.GeoCoordinate, 12, 0, 0);
                // The drawer is opened from the completion handler rather than here, so it appears
                // only after the 2000 animation time has run and the baked data at the target has
                // been rendered.
                keyTargetCameraUpdate.CompletionHandlerAction = KeyTargetCameraAnimationFinished;
                keyTargetCameraUpdate.AnimationTime = 2000;
                Mapbox.KeyTargetCamera = keyTargetCameraUpdate;
            }
        }
        #region Event Handlers
        private void KeyTargetCameraAnimationFinished()
        {
            // Looks up the baked feature under the remembered coordinate; if none is found,
            // nothing is shown.
            var dataFromMap = trailSystemService.GetTrailSystemFromBakedMapDataByCoordinate(selectedTrailSystem.GeoCoordinate);
            if (dataFromMap != null)
            {
                if (RidePlanningService.IsInRidePlanningMode)
                {
                    // In planning mode an ad hoc planning drawer is requested with both the
                    // coordinate and the map data; otherwise the trail system drawer is opened
                    // with the map data alone.
                    var msg = new ShowRidePlanningAdhocDrawerMessage(selectedTrailSystem.GeoCoordinate, dataFromMap);
                    EventHub.Publish(msg);
                }
                else
                {
                    var msg = new ShowMapDrawerMessage(typeof(TrailSystemDrawerViewModel), dataFromMap, false);
                    EventHub.Publish(msg);
                }
            }
        }
        #endregion
	}
}
