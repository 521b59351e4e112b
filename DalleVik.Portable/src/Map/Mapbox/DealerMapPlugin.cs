/*
 * Shows dealers as point features on a selectable, switchable map overlay and acts as a toggle
 * entry in the map menu. Initialize runs the base setup, enables selection on the "dealers" root
 * layer, and then ties the layer's visibility to a stored configuration key. Each dealer entity
 * becomes one point feature. Selecting a dealer opens either the dealer drawer or, in
 * ride-planning mode, the ride-planning drawer with the dealer as its model.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Map.Mapbox
{
    public class DealerMapPlugin : SwitchableSelectableMapPlugin<Dealer>, IMapMenuItemPlugin
    {
        public const string RootLayerName = "dealers";

        readonly IConfigurationService configurationService;

        public string MenuItemID => "btnDealersToggle"; //Name Etched in android for testing. Change it there if u change it.
        public bool IsMenuItemWithNavigation => false;
        public string MenuItemDescription => StringResources.DealersText;
        public string MenuItemIcon => "ShowDealer.png";

        /// <summary>
        /// The switchable overlay is the selectable overlay itself, so toggling the menu item shows
        /// or hides the same layer that selection works on.
        /// </summary>
        public MapOverlay SwitchableOverlay => SelectableOverlay;

        public override bool IsEnabled => true;

        public int GroupSection => 3;

        public DealerMapPlugin(
            IConfigurationService configurationService,
            IEventHub eventHub,
            System.Func<Storage.IRepository<Dealer>> repositoryGetter,
            IRidePlanningService ridePlanningService,
            IThreadInvocationHelper threadHelper) : base(eventHub, repositoryGetter, ridePlanningService, threadHelper)
        {
            this.configurationService = configurationService;
        }

        public override async Task Initialize(MapViewModel map)
        {
            await base.Initialize(map);

            // Runs only after base initialization has finished. The layer's visibility state is
            // read from and stored in configuration under "IsDealersLayerEnabled".
            await this.EnableSelection(null, RootLayerName);
            await this.EnablePersistedShowOnMap(configurationService, "IsDealersLayerEnabled");
        }

        public override async Task ShowDrawer(object parameter)
        {
            // In ride-planning mode the parameter is wrapped in Dealer-typed
            // PlannedRideDrawerArguments instead of going to the dealer drawer. A string is looked
            // up by id only when Repository is the concrete DealerRepository. Any other parameter
            // becomes the model as is.
            if (RidePlanningService.IsInRidePlanningMode)
            {
                var args = new PlannedRideDrawerArguments(PlannedRideDrawerArguments.ModelTypes.Dealer);
                if (parameter is string guid
                && Repository is Storage.DealerRepository dealerRepository)
                {
                    args.Model = await dealerRepository.GetById(guid);
                }
                else
                {
                    args.Model = parameter;
                }

                ShowDrawer<RidePlanningDrawerViewModel>(args);

                return;
            }
            ShowDrawer<DealerDrawerViewModel>(parameter);
        }

        protected override bool IsThisPluginOverlay(string overlayName)
        {
            // Names from the "DealerSearch" overlay also count as this plugin's own, so selections
            // made there are handled by the same code.
            return base.IsThisPluginOverlay(overlayName) || overlayName == "DealerSearch";
        }

        protected override Task<IEnumerable<MapFeature>> EntityToFeatures(Dealer entity)
        {
            // Each dealer yields exactly one point feature, keyed by GuidKey and placed at
            // GeoCoordinate. No async work is needed, so an already completed task is returned.
            var feature = new PointFeature(entity.GuidKey)
            {
                Coordinate = entity.GeoCoordinate,
            };
            return Task.FromResult(new MapFeature[] { feature }.AsEnumerable());
        }

        protected override void OnEntitySelected(string overlayName, bool locateEntityOnMap, string entityGuid, ModelBase model)
        {
            // When a Dealer model is passed, its Id replaces the given guid, so the base class
            // always receives the dealer's Id in that case.
            if (model is Dealer dealer)
                entityGuid = dealer.Id;
            base.OnEntitySelected(overlayName, locateEntityOnMap, entityGuid, model);
        }

        protected override bool OnBakedFeatureSelectedFromMap(string guidKey, MapFeature feature)
        {
            // A feature tapped on the map counts only if its string attributes contain both "name"
            // and "productLines". For example, a feature with just "name", or with no attributes
            // at all, returns false.
            if (feature.StringAttributes == null || !feature.StringAttributes.ContainsKey("name") ||
                    !feature.StringAttributes.ContainsKey("productLines"))
            {
                return false;
            }

            return true;
        }

        protected override void LocateMyEntity(Dealer entity)
        {
            // An invalid coordinate leaves the camera alone. Otherwise KeyTargetCamera is set to
            // look at the dealer using 12.0 and two zero arguments.
            if (entity.GeoCoordinate.IsValid())
            {
                Mapbox.KeyTargetCamera = CameraUpdate.LookAt(entity.GeoCoordinate, 12.0f, 0f, 0f);
            }
        }
    }
}
