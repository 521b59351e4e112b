/*
 * Adds a popularity heat map to the map as one baked vector overlay, with a menu switch that shows
 * or hides it. Initialize builds a selector for every layer whose id starts with RootLayerName,
 * wraps it in the overlay, adds the overlay to the map and then restores the saved switch state.
 * SwitchOn reads and writes that selector's visibility, so it relies on Initialize having run
 * first. Ride type changes are passed on only as a property change for CurrentRideType.
 */
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Services;
using System;
using System.Threading.Tasks;

using Splat;

namespace DalleVik.Portable.PageModels
{
    public class PopularityHeatMapPlugin : MapPlugin, IEnableLogger, IMapPluginWithShowOnMapSwitch, IMapMenuItemPlugin, IMapPluginWithSubDescription
    {
        /// <summary>
        /// Prefix matched against layer ids in the map style; every layer whose id starts with it
        /// is toggled together.
        /// </summary>
        public const string RootLayerName = "trackedRideHeatMap";
        #region Members

        private readonly IConfigurationService configurationService;
        private readonly IRideTypeService rideTypeService;

        /// <summary>
        /// Created in Initialize and exposed through SwitchableOverlay; null until then.
        /// </summary>
        protected MapOverlay switchableOverlay;
        /// <summary>
        /// Shared by the overlay and SwitchOn, so flipping the switch changes visibility on the
        /// very selector the overlay holds.
        /// </summary>
        protected LayerSelector layerSelector;
        #endregion

        public MapOverlay SwitchableOverlay => switchableOverlay;

        public PopularityHeatMapPlugin(IConfigurationService configurationService, IRideTypeService rideTypeService)
        {
            this.configurationService = configurationService;
            this.rideTypeService = rideTypeService;
        }

        public string MenuItemID => "btnHeatMapToggle";

        public bool IsMenuItemWithNavigation => false;

        public string MenuItemDescription => StringResources.HeatmapText;

        public string MenuItemSubDescription => StringResources.HeatmapSubText;

        public string MenuItemIcon => "IconOpenArea.png";

        public AppSku CurrentRideType => rideTypeService.CurrentRideType;

        public string MenuItemSnowIcon => "IconOpenAreaSNO.png";

        public int GroupSection => 1;

        private bool isInitialSwitchStateSet = false;
        public bool IsInitialSwitchStateSet
        {
            get => isInitialSwitchStateSet;
            set
            {
                // Only a real change is stored and announced, so setting the same value twice
                // raises no notification.
                if (isInitialSwitchStateSet == value)
                {
                    return;
                }
                isInitialSwitchStateSet = value;
                RaisePropertyChanged();
            }
        }


        public bool SwitchOn
        {
            // Read straight from the selector, so the switch always reflects the layer's actual
            // visibility, with no separate field to keep in step.
            get => layerSelector.LayerVisibility;
            set
            {
                // Setting the current value returns early, so no SwitchOnChanged event or property
                // notification fires.
                if (SwitchOn == value)
                {
                    return;
                }
                layerSelector.LayerVisibility = value;
                SwitchOnChanged?.Invoke(this, value);
                RaisePropertyChanged();
            }
        }



        public override async Task Initialize(MapViewModel map)
        {
            await base.Initialize(map);
            // Subscribed here rather than in the constructor, so ride type changes are only
            // relayed once the plugin is attached to a map.
            rideTypeService.RideTypeChanged += RideTypeService_RideTypeChanged;
            layerSelector = LayerSelector.IdStartsWith(RootLayerName);

            switchableOverlay = new VectorMapOverlay
            {
                IsBaked = true,
                Name = "HeatMap",
                Layers = new System.Collections.ObjectModel.ObservableCollection<LayerSelector>
                {
                    layerSelector
                }
            };

            map.Overlays.Add(switchableOverlay);

            // Runs last, because restoring the persisted state under this key goes through
            // SwitchOn, which needs the selector and overlay built above.
            await this.EnablePersistedShowOnMap(configurationService, "IsHeatMapLayerEnabled");
        }

        public event SwitchChangedEventHandler SwitchOnChanged;
        #region Event Handlers
        private void RideTypeService_RideTypeChanged(object sender, AppSku newRideType)
        {
            // Only the notification is raised; CurrentRideType itself reads the service each time,
            // so listeners get the new value when they re-read it.
            RaisePropertyChanged(nameof(CurrentRideType));
        }

        #endregion
    }
}
