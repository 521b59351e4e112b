/*
 * Holds the map page's current top and bottom drawer view models and raises property changes so
 * bindings follow them. Drawer requests arrive through DrawerPlugins_ShowDrawerRequested or
 * ShowDrawerAndPanZoomMap, which create the view model from its type and hand it to
 * SetCurrentTopDrawer. SetCurrentTopBottomDrawers replaces both drawers from a message, and
 * NullOutDrawerViews clears both. While a set-feedback-location or set-waypoint-location top
 * drawer, or a set-condition-location bottom drawer, is showing, SetCurrentTopDrawer and
 * SetCurrentBottomDrawer refuse changes. A replaced top drawer is either pushed onto the top
 * drawer navigation stack or the stack is cleared.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using Splat;

namespace DalleVik.Portable.PageModels
{
    public class MapDrawerHandler : INotifyPropertyChanged, Splat.IEnableLogger
    {
        private readonly ITopDrawerNavigationService topDrawerNavigationService;
        private readonly IViewModelFactory viewModelFactory;
        private readonly Common.Events.IEventHub eventHub;

        public MapDrawerHandler(
            ITopDrawerNavigationService topDrawerNavigationService,
            IViewModelFactory viewModelFactory,
            IFeatureService featureService,
            Services.IRideTypeService rideTypeService,
            SatelliteSwitchableMapStylePlugin satelliteMapStylePlugin,
            Services.IRidePlanningService ridePlanningService,
            Services.INavigationService navigationService,
            Common.Events.IEventHub eventHub)
        {
            this.topDrawerNavigationService = topDrawerNavigationService;
            this.viewModelFactory = viewModelFactory;
            this.eventHub = eventHub;

            // The satellite style plugin is passed in as the legend's IShowSatelliteFeed, so the
            // legend follows satellite map changes. The legend starts closed.
            MapLegendDrawerViewModel = new MapLegendDrawerViewModel(featureService, rideTypeService, satelliteMapStylePlugin, navigationService, eventHub)
            {
                MapLegendDrawerViewIsOpen = false
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        Map.Mapbox.MapViewModel mapViewModel;
        public Map.Mapbox.MapViewModel MapViewModel
        {
            get
            {
                return mapViewModel;
            }

            set
            {
                if (Equals(mapViewModel, value))
                {
                    return;
                }

                mapViewModel = value;
                RaisePropertyChanged();
            }
        }

        TopDrawerViewModel currentTopDrawerViewModel;
        public TopDrawerViewModel CurrentTopDrawerViewModel
        {
            get
            {
                return currentTopDrawerViewModel;
            }

            set
            {
                if (Equals(currentTopDrawerViewModel, value))
                {
                    return;
                }

                // The three IsTopDrawer flags are computed from this field, so they are notified
                // together with it.
                currentTopDrawerViewModel = value;
                RaisePropertyChanged(nameof(IsTopDrawerSetFeedbackLocation));
                RaisePropertyChanged(nameof(IsTopDrawerSetWaypointLocation));
                RaisePropertyChanged(nameof(IsTopDrawerWaypointRideFeedback));
                RaisePropertyChanged();
            }
        }

        bool isBottomDrawerMenu;
        public bool IsBottomDrawerMenu
        {
            get
            {
                return isBottomDrawerMenu;
            }

            set
            {
                if (isBottomDrawerMenu == value)
                {
                    return;
                }

                isBottomDrawerMenu = value;
                RaisePropertyChanged();
            }
        }

        BottomDrawerViewModel currentBottomDrawerViewModel;
        public BottomDrawerViewModel CurrentBottomDrawerViewModel
        {
            get
            {
                return currentBottomDrawerViewModel;
            }

            set
            {
                if (Equals(currentBottomDrawerViewModel, value))
                {
                    return;
                }

                // The bottom drawer flags are derived from this field and are re-announced here.
                currentBottomDrawerViewModel = value;
                RaisePropertyChanged(nameof(IsBottomDrawerSetWaypointLocation));
                RaisePropertyChanged(nameof(IsBottomDrawerSetConditionLocation));
                RaisePropertyChanged(nameof(IsBottomDrawerLongPress));
                RaisePropertyChanged();

                // Any actual change, including setting null, resets IsBottomDrawerMenu to false.
                // An unchanged value returns early and leaves the flag as it is.
                IsBottomDrawerMenu = false;
            }
        }

        public bool IsTopDrawerSetFeedbackLocation
        {
            get
            {
                return CurrentTopDrawerViewModel is SetFeedbackLocationTopDrawerViewModel;
            }
        }

        public bool IsTopDrawerSetWaypointLocation
        {
            get
            {
                return CurrentTopDrawerViewModel is SetWaypointLocationTopDrawerViewModel;
            }
        }

        public bool IsTopDrawerWaypointRideFeedback
        {
            get
            {
                return CurrentTopDrawerViewModel is WaypointRideFeedbackTopDrawerViewModel;
            }
        }

        public bool IsBottomDrawerSetWaypointLocation
        {
            get
            {
                return CurrentBottomDrawerViewModel is SetWaypointLocationBottomDrawerViewModel;
            }
        }

        public bool IsBottomDrawerSetConditionLocation
        {
            get
            {
                return CurrentBottomDrawerViewModel is SetConditionLocationBottomDrawerViewModel;
            }
        }

        public bool IsBottomDrawerLongPress
        {
            get
            {

                // True for a WaypointRideFeedbackBottomDrawerViewModel. SetCurrentTopDrawer uses
                // it to hide the button bar and the default location marker.
                return CurrentBottomDrawerViewModel is WaypointRideFeedbackBottomDrawerViewModel;
            }
        }

        MapLegendDrawerViewModel mapLegendDrawerViewModel;
        public MapLegendDrawerViewModel MapLegendDrawerViewModel
        {
            get
            {
                return mapLegendDrawerViewModel;
            }

            set
            {
                if (Equals(mapLegendDrawerViewModel, value))
                {
                    return;
                }

                mapLegendDrawerViewModel = value;
                RaisePropertyChanged();
            }
        }

        public void DrawerPlugins_ShowDrawerRequested(Type drawerType, object parameter, bool addAsChild)
        {
            ShowDrawerAndPanZoomMap(drawerType, parameter, addAsChild);
        }

        public void ShowDrawerAndPanZoomMap(Type drawerType, object parameter, bool addAsChild, Models.GeoCoordinate? geoCoordinate = null)
        {
            // If the factory does not produce a DrawerViewModelBase, only a warning is logged and
            // the current drawers stay unchanged.
            if (viewModelFactory.CreateViewModel<DrawerViewModelBase>(drawerType) is DrawerViewModelBase drawerViewModel)
            {
                SetCurrentTopDrawer(new NavigateToMapItemDetailMessage(drawerViewModel, true, geoCoordinate, addAsChild, true), parameter);
            }
            else
            {
                this.Log().Warn($"Type {drawerType.FullName} is not a DrawerViewModelBase.");
            }
        }

        public void NullOutDrawerViews()
        {
            // Restores the tab bar and hides the button bar before dropping the drawers. Only the
            // bottom drawer gets CleanUpDrawer here. The top drawer reference is simply cleared.
            eventHub.Publish(new Models.TabBarMessage(Models.TabBarMessageType.ShowTabBar));
            eventHub.Publish(new Models.TabBarMessage(Models.TabBarMessageType.HideButtonBar));

            if (CurrentBottomDrawerViewModel != null)
            {
                CurrentBottomDrawerViewModel.CleanUpDrawer();
            }

            CurrentBottomDrawerViewModel = null;
            CurrentTopDrawerViewModel = null;
        }

        public void SetCurrentBottomDrawer(BottomDrawerViewModel bottomDrawerViewModel)
        {
            // Blocks bottom drawer changes while a location-picking drawer is active, so the
            // picking flow is not replaced.
            if (IsTopDrawerSetFeedbackLocation
                    || IsTopDrawerSetWaypointLocation
                    || IsBottomDrawerSetConditionLocation)
            {
                return;
            }

            CurrentBottomDrawerViewModel = bottomDrawerViewModel;
        }

        public void SetCurrentTopBottomDrawers(DisplayBothTopAndBottomDrawersMessage msg)
        {
            // An open top drawer that is not already closing has its DoneCommand run before it is
            // replaced.
            if (ShouldCloseCurrentTopDrawer())
            {
                CurrentTopDrawerViewModel.DoneCommand?.Execute(null);
            }

            // NoTopDrawerViewModel and NoBottomDrawerViewModel act as markers meaning "clear". A
            // message carrying both ends with both drawers null, and the current bottom drawer's
            // DoneCommand is run first.
            if (msg.TopDrawerViewModel is NoTopDrawerViewModel)
            {
                CurrentTopDrawerViewModel = null;
            }
            else
            {
                CurrentTopDrawerViewModel = msg.TopDrawerViewModel as TopDrawerViewModel;
            }

            if (msg.BottomDrawerViewModel is NoBottomDrawerViewModel)
            {
                if (CurrentBottomDrawerViewModel != null)
                {
                    CurrentBottomDrawerViewModel.DoneCommand?.Execute(null);
                }
                CurrentBottomDrawerViewModel = null;
                return;
            }

            // The cast uses "as", so a bottom view model of any other type leaves the bottom
            // drawer null.
            CurrentBottomDrawerViewModel = msg.BottomDrawerViewModel as BottomDrawerViewModel;
        }

        public bool ShouldCloseCurrentTopDrawer()
        {
            // A top drawer already closing is not closed a second time.
            return CurrentTopDrawerViewModel != null && !CurrentTopDrawerViewModel.IsClosing;
        }

        public void SetCurrentTopDrawer(NavigateToMapItemDetailMessage msg, object parameter = null)
        {
            // Requesting the drawer already shown with the same parameter does nothing. This check
            // runs before the location-picking guard.
            if (DrawerHelpers.AreDrawersSame(msg.TopDrawerViewModel, parameter, CurrentTopDrawerViewModel))
                return;

            if (IsTopDrawerSetFeedbackLocation || IsTopDrawerSetWaypointLocation || IsBottomDrawerSetConditionLocation)
                return;

            // A menu bottom drawer is removed and the tab bar restored. A waypoint-feedback bottom
            // drawer stays, but the button bar and default marker are hidden.
            if (IsBottomDrawerMenu)
            {
                eventHub.Publish<Models.TabBarMessage>(new Models.TabBarMessage(Models.TabBarMessageType.ShowTabBar));
                CurrentBottomDrawerViewModel = null;
            }
            else if (IsBottomDrawerLongPress)
            {
                eventHub.Publish<Models.TabBarMessage>(new Models.TabBarMessage(Models.TabBarMessageType.HideButtonBar));
                eventHub.Publish<SetLocationMarkerMessage>(new SetLocationMarkerMessage(SetLocationMarkerType.DefaultMarker, SetLocationMarkerMessageType.Hide));
            }

            if (ShouldCloseCurrentTopDrawer())
            {
                // Execute done command because closing the map can happen
                // without the done button being pressed
                CurrentTopDrawerViewModel.DoneCommand?.Execute(null);
                CurrentTopDrawerViewModel.CleanUpDrawer();
            }

            // The parameter is set and OnNavigatedTo is started before the drawer becomes current.
            // The task is not awaited; its failures are handled by OnNavigatedToExceptionCheck
            // when it completes.
            msg.TopDrawerViewModel.Parameter = parameter;

            msg.TopDrawerViewModel.OnNavigatedToStatus = msg.TopDrawerViewModel.OnNavigatedTo(parameter);
            msg.TopDrawerViewModel.OnNavigatedToStatus.ContinueWith(completed =>
            {
                PageModelBase.OnNavigatedToExceptionCheck(completed, msg.TopDrawerViewModel.GetType());
            }).Forget();



            if (msg.TopDrawerViewModel is NoTopDrawerViewModel)
            {
                CurrentTopDrawerViewModel = null;
                topDrawerNavigationService.Clear();
            }
            else
            {
                // As a child, the current top drawer, if any, is pushed onto the stack before
                // being replaced. Otherwise the stack is cleared.
                if (msg.AddAsChild)
                {
                    if (CurrentTopDrawerViewModel != null)
                        topDrawerNavigationService.Push(CurrentTopDrawerViewModel);
                }
                else
                {
                    topDrawerNavigationService.Clear();
                }

                CurrentTopDrawerViewModel = (TopDrawerViewModel)msg.TopDrawerViewModel;
            }

            // An invalid coordinate moves nothing. A gentle zoom centres FineTargetCamera with
            // tilt 0 over 500. Otherwise KeyTargetCamera looks at the point using 8.0 and two
            // zeros.
            if (msg.ZoomOnObjectCoordinate)
            {
                if (msg.GeoCoordinate.Value.IsValid())
                {
                    if (msg.ShouldGentlyZoomOnObjectCoordinate)
                        MapViewModel.FineTargetCamera = new Map.Mapbox.CameraUpdate()
                        {
                            Center = msg.GeoCoordinate.Value,
                            Tilt = 0,
                            AnimationTime = 500
                        };
                    else
                        MapViewModel.KeyTargetCamera = Map.Mapbox.CameraUpdate.LookAt(msg.GeoCoordinate.Value, 8.0f, 0.0f, 0f);
                }
            }

        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;

            if (handler != null)
            {
                // Only an InvalidOperationException whose message contains "Xamarin.Forms.Init" is
                // swallowed. Every other exception is rethrown.
                try
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
                catch (InvalidOperationException ex)
                {
                    //This is to surpress error in unit test which execuete but payload not used.
                    if (!ex.Message.Contains("Xamarin.Forms.Init"))
                        throw;
                }
            }
        }
    }
}
