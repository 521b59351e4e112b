/*
 * Shows a scale bar while the map camera moves and hides it once camera changes settle. On each
 * CurrentCamera change that the refresh regulator accepts, it converts two screen points 10 DIPs
 * apart, taken at the scale bar position, to coordinates. It divides their distance by 10 to get
 * meters per DIP and shows the bar. Each such change also restarts a debouncer whose callback
 * hides the bar again. The metric setting comes from User.StaticUseMetricUnits at start and is
 * then updated from UseMetricChangedMessage on the UI thread.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels {
    
    public class ScaleBarMapPlugin : MapPlugin {
        private readonly DeviceInformationServiceBase deviceInfo;
        private readonly Debouncer<CameraState> debounceMapUpdate;
        private readonly MapRefreshRegulator mapRefreshRegulator;
        private readonly IEventHub eventHub;

        public ScaleBarMapPlugin(DeviceInformationServiceBase deviceInfo, IThreadInvocationHelper mainThread, IEventHub eventHub) {
            this.deviceInfo = deviceInfo;
            this.eventHub = eventHub;
            // The debouncer is given a delay argument of 5000. Every camera update calls Invoke
            // and restarts it, so OnCameraChangesSettled runs only after movement stops.
            this.debounceMapUpdate = new Debouncer<CameraState>(
                OnCameraChangesSettled,
                5000,
                mainThread
            );
            this.mapRefreshRegulator = new MapRefreshRegulator();
        }

        private object useMetricChangedMessageToken;

        public override async Task Initialize(MapViewModel map) {
            await base.Initialize(map);
            map.PropertyChanged += MapViewModel_PropertyChanged;
            if (ViewModel != null) {
                // The initial unit choice is read from a static user setting, because no message
                // has arrived yet.
                ViewModel.ScalebarUsesMetric = User.StaticUseMetricUnits;
            }

            this.useMetricChangedMessageToken = eventHub.SubscribeOnUiThread<UseMetricChangedMessage>(UseMetricChangedMessageReceived);
        }

        public override void CleanUp() {
            this.eventHub.Unsubscribe<UseMetricChangedMessage>(this.useMetricChangedMessageToken);
            // Clearing the view model turns both handlers into no-ops, since each checks for null.
            ViewModel = null;
        }
        
        public ScaleBarViewModel ViewModel {
            get { return viewModel; }
            set {SetProperty(ref viewModel, value); }
        }
        
        private ScaleBarViewModel viewModel;

        private void MapViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName != nameof(MapViewModel.CurrentCamera)) {
                return;
            }
            
            if (Mapbox.CurrentCamera?.Center == null) {
                return;
            }

            var camera = Mapbox.CurrentCamera;

            // GetLatLonFunc converts screen coordinates to map coordinates; without it, no
            // distance can be measured.
            if (ViewModel == null || Mapbox.GetLatLonFunc == null) {
                return;
            }

            // Tilt is passed as well, so a pure tilt change can also trigger a rescale.
            if (this.mapRefreshRegulator.ShouldUpdateMap(camera.Center, camera.Zoom, camera.Tilt) == false) {
                return;
            }

            var left = ViewModel.ScaleBarPositionX;
            var top = ViewModel.ScaleBarPositionY;
            // Sample width: a 10-DIP span is measured and the result is scaled back to a single
            // DIP.
            var scaleBarMeasureableWidthInDIPs = 10f;

            var leftMapBoundaryCoordinate = Mapbox.GetLatLonFunc((double) left, (double) top);
            var rightMapBoundaryCoordinate = Mapbox.GetLatLonFunc((double) (left + scaleBarMeasureableWidthInDIPs), (double) top);

            var leftPosition = new Position(leftMapBoundaryCoordinate);
            var rightPosition = new Position(rightMapBoundaryCoordinate);

            // Example: if the two points lie 50 meters apart, metersPerDip = 50 / 10 = 5.
            var metersPerDip = leftPosition.DistanceTo(rightPosition) / (double)scaleBarMeasureableWidthInDIPs;             
            
            ViewModel.MetersPerDIPUnderScaleBar = metersPerDip;
            ViewModel.ShowScalebar = true;

            this.debounceMapUpdate.Invoke(Mapbox.CurrentCamera);
        }

        private void UseMetricChangedMessageReceived(UseMetricChangedMessage msg) {
            if (AreMessagesEnabled == false) {
                return;
            }

            if (this.ViewModel != null) {
                this.ViewModel.ScalebarUsesMetric = msg.UseMetric;
            }
        }

        /// <summary>
        /// Hides the bar once the camera has been still for the debounce delay.
        /// </summary>
        private void OnCameraChangesSettled(CameraState camera) {
            if (ViewModel != null) {
                ViewModel.ShowScalebar = false;
            }
        }
    }

}
