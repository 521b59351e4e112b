/*
 * Drives a map screen where the user moves the map to pick a location. On navigation, the camera
 * is placed at a caller-supplied location at zoom 14, or else at the last map position saved in
 * configuration. If neither position is usable, the camera is left unchanged. Done returns the
 * current camera center as the navigation result, and Cancel returns false.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class SelectLocationPageModel : PageModelBase
    {
        private readonly MapStylePlugin mapStylePlugin;
        private readonly IConfigurationService configService;
        private CommandEx cancelCommand;
        private CommandEx doneCommand;
        private string title;
        private string instructions;
        private MapViewModel map;

        public SelectLocationPageModel(IConfigurationService configService, MapStylePlugin mapStylePlugin, IThreadInvocationHelper threadHelper)
        {
            this.mapStylePlugin = mapStylePlugin;
            this.configService = configService;
            // Rotation and tilt are turned off. The style plugin is the only plugin, and its
            // satellite flag is set again on each navigation that supplies settings.
            Map = new MapViewModel(threadHelper, new MapPlugin[] { mapStylePlugin }, true)
            {
                RotationEnabled = false,
                TiltEnabled = false,
            };
        }

        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            // A missing or wrong-typed parameter falls back to the configured last position and
            // leaves Title, Instructions and the satellite flag as they were.
            var settings = navEventArgs?.Parameter as SelectLocationPageModelSettings;
            if (settings != null)
            {
                Title = settings.Title;
                Instructions = settings.Instructions;
                mapStylePlugin.ShowSatelliteMap = settings.ShowSatelliteMap;

                SetInitialMapView(settings);
            }
            else
            {
                SetInitialMapViewFromConfiguration();
            }

            await base.OnNavigatedTo(navEventArgs);
        }

        public string Title
        {
            get { return title; }
            set { Set(() => Title, ref title, value); }
        }

        public string Instructions
        {
            get { return instructions; }
            set { Set(() => Instructions, ref instructions, value); }
        }

        public MapViewModel Map
        {
            get { return map; }
            set { Set(() => Map, ref map, value); }
        }

        public CommandEx CancelCommand
        {
            get
            {
                // Created lazily on first read and reused after that; DoneCommand follows the same
                // pattern.
                return cancelCommand ?? (cancelCommand = new CommandEx(async () => 
                    {
                        await GoBack(false);
                    })
                );
            }
        }

        public CommandEx DoneCommand
        {
            get
            {
                return doneCommand ?? (doneCommand = new CommandEx(async () => 
                    {
                        // The result handed back is the camera center at the moment Done runs, not
                        // the initial location.
                        await GoBack(Map.CurrentCamera.Center);
                    })
                );
            }
        }

        private void SetInitialMapView(SelectLocationPageModelSettings settings)
        {
            // The supplied location must be non-null, pass IsZero as false and pass IsValid.
            // Otherwise the saved configuration position is tried instead.
            if (settings.InitialLocation != null && !settings.InitialLocation.IsZero() && settings.InitialLocation.IsValid())
            {
                Map.KeyTargetCamera = CameraUpdate.LookAt(settings.InitialLocation, 14);
            }
            else
            {
                SetInitialMapViewFromConfiguration();
            }
        }

        private void SetInitialMapViewFromConfiguration()
        {
            var config = configService.CurrentConfiguration;
            // The saved position needs a zoom level above zero and a center that is neither zero
            // nor invalid. Failing that, the method returns without setting a camera.
            if (!(config.LastMapZoomLevel > 0) ||
                config.LastMapCenterCoordinate.IsZero() ||
                !config.LastMapCenterCoordinate.IsValid())
            {
                return;
            }

            Map.KeyTargetCamera = CameraUpdate.LookAt(config.LastMapCenterCoordinate, config.LastMapZoomLevel);
        }
    }

    public class SelectLocationPageModelSettings
    {
        public string Title { get; set; }

        public string Instructions { get; set; }

        public ILatLon InitialLocation { get; set; }

        public bool ShowSatelliteMap { get; set; }
    }
}
