/*
 * View model for the map legend drawer. It tracks whether the legend is open, the current ride
 * type, the satellite map state and the screen orientation, and exposes derived flags for the
 * view. The constructor seeds ride type and satellite state from the services, then subscribes to
 * their change events and to orientation messages on the UI thread. The satellite handler is
 * detached in the finalizer. IsVisible needs the ride types feature enabled and portrait
 * orientation, and is re-announced when orientation or ride type changes.
 */
using System;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Map;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Services;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class MapLegendDrawerViewModel : ViewModelBase
    {
        private readonly Services.INavigationService navigationService;
        readonly IEventHub eventHub;
        readonly IFeatureService featureService;

        /// <summary>
        /// Starts false, so IsVisible stays false until an orientation message reports portrait.
        /// </summary>
        private bool isPortraitOrientation = false;
        private readonly IRideTypeService rideTypeService;
        private bool isSatelliteEnabled;

        /// <summary>
        /// Source of the satellite map setting and its change notifications.
        /// </summary>
        private IShowSatelliteFeed satelliteFeed;

        public MapLegendDrawerViewModel(IFeatureService featureService, IRideTypeService rideTypeService, IShowSatelliteFeed satelliteFeed, INavigationService navigationService, IEventHub eventHub)
        {
            this.featureService = featureService;
            this.rideTypeService = rideTypeService;
            this.navigationService = navigationService;
            this.eventHub = eventHub;
            this.satelliteFeed = satelliteFeed;
            networkConnectivityOffsetY = 0;
            MapLegendDrawerViewIsOpen = false;

            this.eventHub.SubscribeOnUiThread<OrientationChangeMessage>(msg =>
            {
                IsPortraitOrientation = msg.IsPortrait;
            });

            // The initial values are assigned through the setters before the change handlers are
            // attached, so bindings receive them as ordinary notifications.
            CurrentRideType = this.rideTypeService.CurrentRideType;
            IsSatelliteEnabled = satelliteFeed.ShowSatelliteMap;

            // Subscribe to the state change between satellite  or default map
            this.satelliteFeed.ShowSatelliteMapChanged += SatelliteFeed_ShowSatelliteMapChanged;
            this.rideTypeService.RideTypeChanged += RideTypeService_RideTypeChanged;
        }

        private void RideTypeService_RideTypeChanged(object sender, AppSku e)
        {
            CurrentRideType = e;
        }

        ~MapLegendDrawerViewModel()
        {
            satelliteFeed.ShowSatelliteMapChanged -= SatelliteFeed_ShowSatelliteMapChanged;
        }

        /// <summary>
        /// Each read creates a new command. That command only closes the legend and never opens it.
        /// </summary>
        public CommandEx CloseLegendCommand => new CommandEx(() => MapLegendDrawerViewIsOpen = false);
        AppSku currentRideType;

        public AppSku CurrentRideType
        {
            get
            {
                return currentRideType;
            }

            set
            {
                if (currentRideType == value)
                {
                    return;
                }

                // Derived flags are notified along with the value. For example, switching to
                // AppSku.ORV makes IsCurrentRideTypeORV and IsCurrentRideTypeOrStyleChanged true
                // and re-evaluates IsVisible.
                currentRideType = value;
                RaisePropertyChanged(nameof(IsCurrentRideTypeORV));
                RaisePropertyChanged(nameof(IsCurrentRideTypeOrStyleChanged));
                RaisePropertyChanged(nameof(IsVisible));
                RaisePropertyChanged();
            }
        }

        private bool mapLegendDrawerViewIsOpen;
        public bool MapLegendDrawerViewIsOpen
        {
            get
            {
                return mapLegendDrawerViewIsOpen;
            }

            set
            {
                if (mapLegendDrawerViewIsOpen == value)
                {
                    return;
                }

                mapLegendDrawerViewIsOpen = value;
                // ShowLegendCommand returns a fresh instance on every read, so it is re-announced
                // when the open state flips.
                RaisePropertyChanged(nameof(ShowLegendCommand));
                RaisePropertyChanged();
            }
        }


        public bool IsCurrentRideTypeORV { get => CurrentRideType == AppSku.ORV; }

        /// <summary>
        /// True if the satellite map is on or the ride type is ORV. For example, the default map
        /// with a non-ORV ride type gives false.
        /// </summary>
        public bool IsCurrentRideTypeOrStyleChanged => IsSatelliteEnabled || IsCurrentRideTypeORV;

        public bool IsPortraitOrientation
        {
            get
            {
                return isPortraitOrientation;
            }
            set
            {
                if (isPortraitOrientation == value)
                {
                    return;
                }

                isPortraitOrientation = value;
                RaisePropertyChanged();
                RaisePropertyChanged("IsVisible");
            }
        }

        public bool IsSatelliteEnabled
        {
            get
            {
                return isSatelliteEnabled;
            }

            set
            {
                if (isSatelliteEnabled == value)
                {
                    return;
                }

                isSatelliteEnabled = value;
                RaisePropertyChanged(nameof(IsCurrentRideTypeOrStyleChanged));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The feature check is queried on every read, so a change there alone does not raise a
        /// notification.
        /// </summary>
        public bool IsVisible => featureService.IsRideTypesEnabled() && IsPortraitOrientation;

        double networkConnectivityOffsetY;
        public double NetworkConnectivityOffsetY
        {
            get { return networkConnectivityOffsetY; }
            set
            {
                if (networkConnectivityOffsetY == value)
                {
                    return;
                }

                networkConnectivityOffsetY = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(NetworkConnectivityOffsetY));
            }
        }

        /// <summary>
        /// Called when the satellite map setting changes. Updates the map style state.
        /// </summary>
        private void SatelliteFeed_ShowSatelliteMapChanged(object sender, bool e)
        {
            // Routes the feed's new value through the setter, so IsCurrentRideTypeOrStyleChanged
            // is updated as well.
            IsSatelliteEnabled = e;
        }

        /// <summary>
        /// Toggles the showing of the legend menu.
        /// </summary>
        public CommandEx ShowLegendCommand => new CommandEx(() =>
        {
            MapLegendDrawerViewIsOpen = !MapLegendDrawerViewIsOpen;
        });

        CommandEx showTrailsLayerCommand;
        /// <summary>
        /// Opens the trails layer page.
        /// </summary>
        public CommandEx ShowTrailsLayerCommand => showTrailsLayerCommand ?? (showTrailsLayerCommand = new CommandEx(async () =>
            await navigationService.NavigateTo<TrailsLayerPageModel>()));
    }
}
