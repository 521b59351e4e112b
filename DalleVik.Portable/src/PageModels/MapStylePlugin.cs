using System;
using System.Diagnostics;
using System.Threading.Tasks;

using Naxam.Controls.Forms;
using Splat;

using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Sets the map style from the current ride type and the satellite switch state.
    /// </summary>
    public class MapStylePlugin : MapPlugin, IShowSatelliteFeed, IEnableLogger
    {
        private static readonly TimeSpan StyleLifeTime = (AppConfig.Environment == AppEnvironment.Dev)
            ? TimeSpan.FromSeconds(60)
            : TimeSpan.FromHours(24);
        /// <summary>
        /// Number of whole style lifetimes elapsed in local time. In Dev it advances every 60
        /// seconds, elsewhere every 24 hours. It is computed once, when the static field is
        /// initialized, and stays fixed for the process.
        /// </summary>
        private static long cacheBusterId = (DateTime.Now.Ticks / StyleLifeTime.Ticks);

        private readonly IRideTypeService rideTypeService;
 
        private bool initialized;
        private bool showSatelliteMap;
        private bool showDebugInfo;

        private AppSku rideType = AppSku.NONE;

        public MapStylePlugin(IRideTypeService rideTypeService)
        {
            this.rideTypeService = rideTypeService;
        }

        public bool ShowSatelliteMap
        {
            get => showSatelliteMap;
            set
            {
                if (showSatelliteMap != value)
                {
                    showSatelliteMap = value;
                    RaisePropertyChanged();

                    // refreshes Mapbox map style when we need to change between satellite and base layer.
                    // Does NOT refresh map style when tapping other layers (POIs, road segs, parcel, etc).  
                    UpdateMapStyle();

                    // Raised only on a real change, and after the style has already been swapped.
                    ShowSatelliteMapChanged?.Invoke(this, value);
                }
            }
        }

        public async override Task Initialize(MapViewModel map)
        {
            if (this.showDebugInfo)
            {
                Debug.WriteLine($"{this.GetType().Name} Initialize() start");
            }

            await base.Initialize(map);

            // Set before waiting for the ride type service. A satellite toggle during that wait
            // already restyles, using whatever ride type is held at that moment.
            this.initialized = true;

            if (this.rideTypeService.IsEnabled)
            {
                if (this.showDebugInfo)
                {
                    Debug.WriteLine($"{this.GetType().Name} Initialize() awaiting rideTypeService.OnReady");
                }

                // Enable Mapbox Style to show the correct map style for the service
                await this.rideTypeService.OnReady;

                // we want this.rideType to resolve to a valid / non - AppSku.NONE rideType.  We won't know if it's valid, however, until
                // after rideTypeService.OnReady occurs (which is after IRideTypeService.TryInitialize() has successfully occurred)
                this.rideType = this.ToValidSku(this.rideTypeService.CurrentRideType);

                // Subscribed only after the first valid ride type is known. When the service is
                // disabled, the ride type stays at AppConfig.AppSku and never changes.
                this.rideTypeService.RideTypeChanged += this.RideTypeService_RideTypeChanged;
            }
            else
            {
                this.rideType = AppConfig.AppSku;
            }

            if (this.showDebugInfo)
            {
                Debug.WriteLine($"{this.GetType().Name} Initialize() calling UpdateMapStyle()");
            }

            this.UpdateMapStyle();

            if (this.showDebugInfo)
            {
                Debug.WriteLine($"{this.GetType().Name} Initialize() end");
            }
        }

        public event EventHandler<bool> ShowSatelliteMapChanged;

        /// <summary>
        /// Does nothing until Initialize has set initialized. A ShowSatelliteMap value set earlier
        /// is only stored, and Initialize applies it.
        /// </summary>
        private void UpdateMapStyle()
        {
            if (!this.initialized)
            {
                return;
            }

            var mapboxConfiguration = new MapboxConfiguration(this.rideType, AppConfig.Environment);
            var mapStyleId = this.ShowSatelliteMap ? mapboxConfiguration.MapboxSatelliteStyleId : mapboxConfiguration.MapboxBaseStyleId;

            this.Mapbox.MapStyle = new MapStyle(mapStyleId, ownerId: AppConfig.MapboxOwnerId);
        }

        private void RideTypeService_RideTypeChanged(object sender, AppSku newRideType)
        {
            // we don't want this.rideType to resolve to AppSku.NONE, so use AppConfig.AppSku if appropriate
            var validRideType = this.ToValidSku(newRideType);

            // only update the map style and this.rideType when validRideType != this.rideType
            if (validRideType != this.rideType)
            {
                this.rideType = validRideType;
                this.UpdateMapStyle();
            }
        }

        // Resolve AppSku NONE to a valid SKU
        private AppSku ToValidSku(AppSku sku)
        {
            return sku == AppSku.NONE ? AppConfig.AppSku : sku;
        }
    }
}
