/*
 * Sets the initial map view once from the configuration's stored center and zoom, without loading
 * persisted properties or saving camera changes back. Initialize runs base initialization and then
 * the virtual SetInitialMapView, which subclasses may replace.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Permissions;
using Splat;

namespace DalleVik.Portable.PageModels
{
    public class FirstViewReadOnlyMapPlugin : MapPlugin, IEnableLogger
    {
        private readonly IConfigurationService configService;

        public FirstViewReadOnlyMapPlugin(IConfigurationService configService)
        {
            this.configService = configService;
        }

        public override async Task Initialize(MapViewModel map)
        {
            await base.Initialize(map);
            await SetInitialMapView();
        }
        /// <summary>
        /// The zoom only has to be above 0 and is used without clamping; the work is synchronous
        /// and returns a completed task.
        /// </summary>
        protected virtual Task SetInitialMapView()
        {
            var config = configService.CurrentConfiguration;

            if (config.LastMapZoomLevel > 0 && !config.LastMapCenterCoordinate.IsZero() && config.LastMapCenterCoordinate.IsValid())
            {
                Mapbox.KeyTargetCamera = CameraUpdate.LookAt(config.LastMapCenterCoordinate, config.LastMapZoomLevel);
            }
            else
                this.Log().Info("COULD NOT SET INITIAL VIEW FROM CONFIGURATION - POSITION WAS ZERO");

            return Task.CompletedTask;
        }
    }
}
