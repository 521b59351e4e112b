/*
 * Lets the user choose a point on a map and returns the map's center to the previous page. The
 * constructor builds a map view model with only the style plugin, and with rotation and tilt
 * turned off. OnNavigatingTo aims the camera at the passed coordinate or, failing that, at the
 * device's current location. SetLocationCommand reads the camera center and passes it back through
 * GoBack, while CancelCommand goes back without a value.
 */
using System.Windows.Input;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using System.Threading.Tasks;
using System.Reactive;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Report issue set location page model.
    /// </summary>
    public class ReportIssueSetLocationPageModel : PageModelBase
    {
        private readonly INavigationService navigationService;
        private readonly ILocationService locationService;
        public ReportIssueSetLocationPageModel(
            INavigationService navigationService,
            MapStylePlugin mapStylePlugin,
            ILocationService locationService,
            IThreadInvocationHelper threadHelper)
        {
            var mapPlugins = new MapPlugin[] { 
                mapStylePlugin, 
            };

            this.navigationService = navigationService;
            this.locationService = locationService;
            MapViewModel = new MapViewModel(threadHelper, mapPlugins, true)
            {
                RotationEnabled = false,
                TiltEnabled = false,
            };
        }

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        /// <value>The cancel command.</value>
        public ICommand CancelCommand => new CommandEx(async () =>
        {
            await navigationService.GoBack();
        });

        /// <summary>
        /// Gets the set location command.
        /// </summary>
        /// <value>The set location command.</value>
        public ICommand SetLocationCommand => new CommandEx(async () =>
        {
            // The chosen point is whatever lies at the camera center when the command runs, so the
            // user picks a location by panning the map under it.
            var location = MapViewModel.CurrentCamera.Center;
            await navigationService.GoBack(location);
        });

        private MapViewModel _mapViewModel;
        public MapViewModel MapViewModel
        {
            get => _mapViewModel;
            private set
            {
                if (Equals(_mapViewModel, value)) return;
                _mapViewModel = value;
                RaisePropertyChanged();
            }
        }

        public override Task OnNavigatingTo(object parameter)
        {
            ILatLon coordinate = null;
            if (parameter is ILatLon latLon)
                coordinate = latLon;

            // The device location is used only when no coordinate was passed and the location
            // service reports a valid current location.
            if (coordinate == null && locationService.HasValidCurrentLocation())
                coordinate = locationService.GetCurrentLocation();

            // For example, a passed coordinate centers the camera there at zoom 12. When there is
            // neither a passed coordinate nor a valid device location, the camera target is left
            // unset and the map keeps its default view.
            if (coordinate != null)
                MapViewModel.KeyTargetCamera = CameraUpdate.LookAt(coordinate, zoom: 12);

            return base.OnNavigatingTo(parameter);
        }
    }
}
