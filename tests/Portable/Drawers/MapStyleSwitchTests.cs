/*
 * Checks that the satellite map-style plugin, once attached to a map view model, changes the map's
 * style URL each time its switch is toggled. A stub ride-type service fixes the app to the SNO
 * sku. The expected style ids come from a MapboxConfiguration built for that same sku and the app
 * environment, so the test follows whatever ids that configuration holds.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xunit;

namespace DalleVik.Tests.Portable.Drawers
{
    public class MapStyleSwitchTests
    {
        /// <summary>
        /// The event accessors do nothing, so no ride-type change can reach the plugin during the
        /// test.
        /// </summary>
        class FixedRideType : IRideTypeService
        {
            public event EventHandler<AppSku> RideTypeChanged { add { } remove { } }
            public AppSku CurrentRideType => AppSku.SNO;
            public bool UserHasChosenRideType => true;
            public bool IsEnabled => true;
            public Task UpdateCurrentRideType(AppSku sku) => Task.CompletedTask;
            public Task OnReady => Task.CompletedTask;
        }

        [Fact]
        public async Task TheSatelliteSwitchSwapsTheMapToTheSatelliteStyleAndBack()
        {
            var plugin = new SatelliteSwitchableMapStylePlugin(new FixedRideType(), null);
            var map = new MapViewModel((IThreadInvocationHelper)null);
            // Initialize has to run before the switch is set, because it gives the plugin the map
            // whose style it changes.
            await plugin.Initialize(map);
            var styles = new MapboxConfiguration(AppSku.SNO, AppConfig.Environment);

            plugin.SwitchOn = true;
            // The leading slash makes the check match the whole last path segment of the style
            // URL, not just its tail.
            Assert.EndsWith("/" + styles.MapboxSatelliteStyleId, map.MapStyle.UrlString);

            plugin.SwitchOn = false;
            Assert.EndsWith("/" + styles.MapboxBaseStyleId, map.MapStyle.UrlString);
        }
    }
}
