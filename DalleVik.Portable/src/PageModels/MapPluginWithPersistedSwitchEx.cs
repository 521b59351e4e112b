/*
 * Ties a plugin's on/off switch to a persisted boolean setting. The switch starts from the stored
 * value, and every later switch change is written back. PersistedSwitchHandler holds the loaded
 * setting, and the plugin's SwitchOnChanged event keeps it alive through its subscription.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public static class MapPluginWithPersistedSwitchEx
    {
        public static async Task EnablePersistedShowOnMap(this IMapPluginWithSwitch mapPlugin,
            IConfigurationService configurationService, string configurationPropertyName)
        {
            try
            {
                var persister = new PersistedSwitchHandler(mapPlugin, configurationService);
                await persister.Initialize(configurationPropertyName);
                // Set only after loading succeeds. If anything throws, the error goes to the
                // console and this flag stays unset.
                mapPlugin.IsInitialSwitchStateSet = true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }


        private class PersistedSwitchHandler
        {
            private readonly IMapPluginWithSwitch mapPlugin;
            private readonly IConfigurationService configurationService;
            private IPersisted<bool> persistedSwitchState;

            public PersistedSwitchHandler(IMapPluginWithSwitch mapPlugin, IConfigurationService configurationService)
            {
                this.mapPlugin = mapPlugin;
                this.configurationService = configurationService;
            }

            public async Task Initialize(string configurationPropertyName)
            {
                persistedSwitchState = await configurationService.GetPersistedProperty<bool>(configurationPropertyName);
                // A setting that is missing or null starts the switch off. The switch is set
                // before the handler subscribes, so loading the value is not written back.
                mapPlugin.SwitchOn = persistedSwitchState?.Value ?? false;
                mapPlugin.SwitchOnChanged += OnShowOnMapSwitchChanged;
            }

            private void OnShowOnMapSwitchChanged(object sender, bool value)
            {
                // With no persisted setting, switch changes are not saved.
                if (persistedSwitchState != null)
                    persistedSwitchState.Value = value;
            }
        }
    }
}
