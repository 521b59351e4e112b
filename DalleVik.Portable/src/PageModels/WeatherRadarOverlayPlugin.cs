/*
 * Weather radar overlay plugin that supplies the "radar" layer name, a legend image and menu
 * metadata to the Aeris overlay base. Its SwitchOn property toggles overlay visibility and
 * notifies legend and switch listeners. Initialize restores the saved on/off state under
 * "IsRadarLayerEnabled".
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels.MapTab.MapPlugins;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class WeatherRadarOverlayPlugin : AerisOverlayPlugin, IMapPluginWithLegend,
        IMapPluginWithMapLayersSwitch,
        IMapPluginWithShowOnMapSwitch
    {
        /// <summary>
        /// Returned by GetLayer as the layer this plugin shows.
        /// </summary>
        public static string LayerName = "radar";
        private readonly IConfigurationService configurationService;

        public string LegendImage => "DalleVik.Portable.Resources.RadarLegend.png";

        public event EventHandler<bool> LegendVisibilityChanged;
        public event SwitchChangedEventHandler SwitchOnChanged;

        public bool IsHeightScaled => false;

        public string MenuItemID => "btnWeatherRadarToggle";

        public bool IsMenuItemWithNavigation => false;

        public bool MapLayerSwitchVisible => true;

        public string MenuItemDescription => StringResources.RadarWeatherText;

        public string MenuItemIcon => "DalleVik.Portable.Resources.Radar.png";

        public WeatherRadarOverlayPlugin(IConfigurationService configurationService)
        {
            this.configurationService = configurationService;
        }

        public MapOverlay SwitchableOverlay => Overlay;

        public bool SwitchOn
        {
            get
            {
                //if layer not created, return false.
                if (Overlay == null) return false;
                return Overlay.IsVisible;
            }
            set
            {
                // With no overlay yet, setting true only raises PropertyChanged, and the getter
                // still returns false.
                if (SwitchOn == value)
                    return;

                if (Overlay != null && value != Overlay.IsVisible)
                {
                    Overlay.IsVisible = value;
                    // Both events fire only when visibility actually changes, carrying the new
                    // state.
                    LegendVisibilityChanged?.Invoke(this, value);
                    SwitchOnChanged?.Invoke(this, value);
                }
                RaisePropertyChanged();
            }
        }

        public int GroupSection => 1;


        public void HideLegend()
        {
            // Hiding the legend turns the whole radar layer off and fires both events.
            SwitchOn = false;
        }

        public override async Task Initialize(MapViewModel map)
        {
            await base.Initialize(map);
            // Restores the persisted switch state after the base has initialized the overlay.
            await this.EnablePersistedShowOnMap(this.configurationService, "IsRadarLayerEnabled");
        }

        protected override string GetLayer()
        {
            return LayerName;
        }
    }
}
