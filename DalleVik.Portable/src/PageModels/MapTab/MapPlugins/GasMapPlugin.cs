/*
 * Adds a fuel toggle to the map menu but has no overlay of its own. Turning SwitchOn on or off
 * publishes MapGasToggledMessage and raises SwitchOnChanged, so subscribers decide what is shown.
 */
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;

namespace DalleVik.Portable.PageModels.MapTab.MapPlugins {
    public class GasMapPlugin : MapPlugin, IMapPluginWithShowOnMapSwitch, IMapPluginWithSwitch, IMapMenuItemPlugin
    {
        private IEventHub eventHub;
        bool switchOn;
        /// <summary>
        /// Starts as true. Only the property setter below changes it.
        /// </summary>
        bool isInitialSwitchStateSet = true;

        public GasMapPlugin(IEventHub eventHub)
        {
            this.eventHub = eventHub;
        }

        public string MenuItemID => "btnGasMapToggle";

        public string MenuItemDescription => StringResources.FuelText;

        public string MenuItemIcon => "DalleVik.Portable.Resources.ShowPoi.png";

        public bool SwitchOn
        {
            get => switchOn;
            set
            {
                // Setting the same value again does nothing, so the message and event fire only on
                // real changes.
                if (switchOn != value)
                {
                    switchOn = value;
                    RaisePropertyChanged();

                    eventHub.Publish(new MapGasToggledMessage(value));
                    SwitchOnChanged?.Invoke(this, value);
                }
            }
        }

        public bool IsInitialSwitchStateSet
        {
            get => isInitialSwitchStateSet;
            set
            {
                if (isInitialSwitchStateSet != value)
                {
                    isInitialSwitchStateSet = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// No overlay is returned, so toggling this plugin shows or hides nothing directly and only
        /// broadcasts the new state.
        /// </summary>
        public MapOverlay SwitchableOverlay => null;

        public bool IsMenuItemWithNavigation => false;

        public int GroupSection => 3;

        public event SwitchChangedEventHandler SwitchOnChanged;
    }
}
