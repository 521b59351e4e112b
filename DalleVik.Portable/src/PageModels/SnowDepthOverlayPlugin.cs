/*
 * Provides the snow-depth overlay: its layer name, legend image, menu item data and a switch that
 * shows or hides the overlay. Whether it is enabled comes from the feature service, and the
 * map-layer switch is visible only while the ride type is SNO, rechecked on every ride type
 * change. Initialize must run after construction: it initialises the base, applies the current
 * ride type, subscribes to changes and passes the "IsSnowDepthLayerEnabled" key to
 * EnablePersistedShowOnMap.
 */
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Services;
using System;
using System.Threading.Tasks;

namespace DalleVik.Portable.PageModels
{
    public class SnowDepthOverlayPlugin : AerisOverlayPlugin, IMapPluginWithLegend, IMapPluginWithMapLayersSwitch, IMapPluginWithShowOnMapSwitch, IMapPluginWithSwitch, IMapMenuItemPlugin
    {
        bool mapLayerSwitchVisible;
        private readonly IFeatureService featureService;
        public event EventHandler<bool> LegendVisibilityChanged;

        private readonly IRideTypeService rideTypeService;
        private readonly IConfigurationService configurationService;

        /// <summary>
        /// Static and not readonly, so GetLayer returns whatever value it holds at the time of the
        /// call.
        /// </summary>
        public static string LayerName = "snowdepth";

        public SnowDepthOverlayPlugin(IFeatureService featureService,
                                      IRideTypeService rideTypeService,
                                      IConfigurationService configurationService)
        {
            this.featureService = featureService;
            this.rideTypeService = rideTypeService;
            this.configurationService = configurationService;
        }
        public string LegendImage {
            get { return "DalleVik.Portable.Resources.SnowDepthLegend.png"; }
        }

        public bool IsHeightScaled
        {
            get { return true; }
        }

        public override bool IsEnabled
        {
            get
            {
                return featureService.IsSnowDepthEnabled();
            }
        }

        public string MenuItemID
        {
            get
            {
                return "btnSnowDepthToggle";
            }
        }

        public bool IsMenuItemWithNavigation
        {
            get
            {
                return false;
            }
        }

        public bool MapLayerSwitchVisible
        {
            get { return mapLayerSwitchVisible; }
            private set
            {
                if (mapLayerSwitchVisible == value) { return; }

                mapLayerSwitchVisible = value;
                RaisePropertyChanged();
            }
        }

        public string MenuItemDescription
        {
            get
            {
                return StringResources.SnowDepthText;
            }
        }

        public string MenuItemIcon
        {
            get
            {
                return "DalleVik.Portable.Resources.SnowDepth.png";
            }
        }

        /// <summary>
        /// Exposes the same overlay object that SwitchOn toggles.
        /// </summary>
        public MapOverlay SwitchableOverlay => Overlay;

        /// <summary>
        /// Reads false when no overlay exists. Setting it changes visibility and raises
        /// LegendVisibilityChanged, then SwitchOnChanged, only when an overlay exists, but property
        /// change is raised in either case.
        /// </summary>
        public bool SwitchOn
        {
            get
            {
                if (this.Overlay == null) { return false; }
                return this.Overlay.IsVisible;
            }

            set
            {
                if (this.SwitchOn == value) { return; }
                if (this.Overlay != null && value != this.Overlay.IsVisible)
                {
                    this.Overlay.IsVisible = value;
                    this.LegendVisibilityChanged?.Invoke(this, value);
                    SwitchOnChanged?.Invoke(this, value);
                }

                this.RaisePropertyChanged();
            }
        }


        public int GroupSection
        {
            get
            {
                return 1;
            }
        }

        public event SwitchChangedEventHandler SwitchOnChanged;

        public override async Task Initialize(MapViewModel map)
        {
            await base.Initialize(map);

            InitializeRideType();

            rideTypeService.RideTypeChanged += RideTypeService_RideTypeChanged;

            await this.EnablePersistedShowOnMap(configurationService, "IsSnowDepthLayerEnabled").ConfigureAwait(true);
        }

        public void HideLegend()
        {
            // Hiding the legend switches the whole overlay off and fires both switch events.
            this.SwitchOn = false;
        }

        protected override string GetLayer()
        {
            return LayerName;
        }

        void InitializeRideType()
        {
            // Sets the starting visibility, since RideTypeChanged only reports later changes.
            MapLayerSwitchVisible = rideTypeService.CurrentRideType == AppSku.SNO;
        }

        void RideTypeService_RideTypeChanged(object sender, AppSku e)
        {
            MapLayerSwitchVisible = e == AppSku.SNO;
        }
    }
}
