/*
 * Adds a persisted on/off menu switch to a map style plugin. Initialize restores the switch from
 * configuration, and each real change to the switch updates ShowSatelliteMap, then raises
 * SwitchOnChanged with the new value and PropertyChanged.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels {
    /// <summary>
    /// Exposes the satellite map style as a layer switch; SwitchOn reads and writes
    /// ShowSatelliteMap.
    /// </summary>
    public class SatelliteSwitchableMapStylePlugin : MapStylePlugin, IMapPluginWithMapLayersSwitch, IMapPluginWithShowOnMapSwitch {
        public event SwitchChangedEventHandler SwitchOnChanged;

        private readonly IConfigurationService configurationService;

        /// <summary>
        /// Backing field for IsInitialSwitchStateSet; this class writes it only through that
        /// property's setter.
        /// </summary>
        private bool isInitialSwitchStateSet;
        
        public SatelliteSwitchableMapStylePlugin(
            IRideTypeService rideTypeService, 
            IConfigurationService configurationService): base(rideTypeService) {
            this.configurationService = configurationService;
        }

        #region " IMapPluginWithMapLayersSwitch, IMapPluginWithShowOnMapSwitch "

        public string MenuItemID => "btnSatelliteToggle";

        public bool IsMenuItemWithNavigation => false;

        /// <summary>
        /// Always shown, for every ride type, unlike RidingConditionsMapPlugin, whose switch is
        /// shown only for SNO.
        /// </summary>
        public bool MapLayerSwitchVisible => true;

        public string MenuItemDescription => StringResources.SatelliteMapText;
       
        public string MenuItemIcon => "DalleVik.Portable.Resources.Satellite.png";

        public bool SwitchOn {
            get => ShowSatelliteMap;
            set {
                // Assigning the current value raises neither SwitchOnChanged nor PropertyChanged.
                if (SwitchOn == value) {
                    return;
                }
                // ShowSatelliteMap is updated before the event fires, so a SwitchOnChanged handler
                // that reads SwitchOn already sees the new value.
                this.ShowSatelliteMap = value;
                SwitchOnChanged?.Invoke(this, value);
                RaisePropertyChanged();
            }
        }

        public bool IsInitialSwitchStateSet {
            get { return this.isInitialSwitchStateSet; }
            set { SetProperty(ref this.isInitialSwitchStateSet, value); }
        }

        public int GroupSection => 1;

        /// <summary>
        /// Returns null because this switch has no overlay of its own; it works only through
        /// ShowSatelliteMap.
        /// </summary>
        public MapOverlay SwitchableOverlay => null;
        
        #endregion // IMapPluginWithMapLayersSwitch

        public override async Task Initialize(MapViewModel map) {
            // The saved switch state is applied before base.Initialize runs, the reverse of the
            // order RidingConditionsMapPlugin uses.
            await this.EnablePersistedShowOnMap(this.configurationService, "IsSatelliteLayerEnabled");
            await base.Initialize(map);
            
        }

    }
}
