/*
 * Backs the bottom drawer opened at a tapped map point, with buttons to add a waypoint, send map
 * feedback, or report riding conditions. The constructor sets which buttons show, records the
 * tapped coordinate, and publishes tab bar and marker messages. Each button first calls
 * EnsureLoggedIn. For a guest, it offers a login, logs the choice, closes the drawer and cancels
 * the action. A riding-conditions report is not started here: the drawer raises
 * StartRidingConditionReportEvent for a subscriber to handle.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable.PageModels
{
    public class WaypointRideFeedbackBottomDrawerViewModel : BottomDrawerViewModel, IEnableLogger
    {
        private const string DrawerName = "Waypoint/Ride/Feedback Bottom Drawer";

        private readonly IMainMapController mainMapController;
        private readonly MapPageModel pageModel;
        private readonly IUserDialogs dialogService;
        private readonly IWaypointService waypointService;

        private bool showFeedbackButton;
        public bool ShowFeedbackButton
        {
            get 
            {
                return this.showFeedbackButton; 
            }
            
            private set
            {
                if (this.showFeedbackButton == value)
                    return;
                
                this.showFeedbackButton = value;
                this.RaisePropertyChanged(nameof(this.ShowFeedbackButton));
            }
        }

        private bool showReportRidingConditionsButton;
        public bool ShowReportRidingConditionsButton
        {
            get 
            {
                return this.showReportRidingConditionsButton; 
            }
            
            private set
            {
                if (this.showReportRidingConditionsButton == value)
                    return;
                
                this.showReportRidingConditionsButton = value;
                this.RaisePropertyChanged(nameof(this.ShowReportRidingConditionsButton));
            }
        }
        
        public WaypointRideFeedbackBottomDrawerViewModel(
            IMainMapController mainMapController,
            MapPageModel pageModel,
            IUserDialogs dialogService,
            DeviceInformationServiceBase deviceInformationService,
            IEventHub eventHub,
            IWaypointService waypointService,
            bool showFeedbackButton,
            bool showReportRideConditionsButton,
            GeoCoordinate coordinate) : base(deviceInformationService, eventHub)
        {
            this.mainMapController = mainMapController;
            this.pageModel = pageModel;
            this.dialogService = dialogService;
            this.waypointService = waypointService;

            this.ShowFeedbackButton = showFeedbackButton;
            this.ShowReportRidingConditionsButton = showReportRideConditionsButton;
            this.TappedCoordinate = coordinate;

            // In landscape, the tab bar is shown first, then the hide-with-cancel message is
            // published. The marker is shown with an offset argument of -25.
            if (this.DeviceInformationService.IsDeviceLandscape)
            {
                this.eventHub.Publish(new TabBarMessage(TabBarMessageType.ShowTabBar));
            }

            this.eventHub.Publish(new TabBarMessage(TabBarMessageType.HideTabBarWithCancel));
            this.eventHub.Publish(new SetLocationMarkerMessage(SetLocationMarkerType.DefaultMarker, SetLocationMarkerMessageType.SetImageAndShow, -25));

            // Done hides the marker and the button bar, and shows the tab bar again only in
            // portrait.
            this.DoneCommand = new CommandEx(() =>
            {
                this.eventHub.Publish(new SetLocationMarkerMessage(SetLocationMarkerType.DefaultMarker, SetLocationMarkerMessageType.Hide));
                this.eventHub.Publish(new TabBarMessage(TabBarMessageType.HideButtonBar));

                if (!this.IsLandscape)
                {
                    this.eventHub.Publish(new TabBarMessage(TabBarMessageType.ShowTabBar));
                }
            });
        }

        public event EventHandler<GeoCoordinate?> StartRidingConditionReportEvent;

        /// <summary>
        /// True while the recording state service reports an active recording device type.
        /// </summary>
        public bool IsRecording
        {
            get { return this.pageModel.RideRecordingStateService.ActiveRecordingDeviceType != null; }
        }

        private GeoCoordinate? tappedCoordinate;
        public GeoCoordinate? TappedCoordinate
        {
            get { return this.tappedCoordinate; }
            private set
            {
                if (Nullable.Equals(this.TappedCoordinate, value)) return;

                this.tappedCoordinate = value;
                this.RaisePropertyChanged(nameof(this.TappedCoordinate));
            }
        }

        public CommandEx AddWaypointCommand
        {
            get
            {
                // The waypoint is created at the camera centre and then selected. If the camera
                // has no centre, an unsaved, empty Waypoint is passed to SelectOnMap.
                return new CommandEx(async () =>
                {
                    if (await this.EnsureLoggedIn(StringResources.GuestLoginToAddWaypoints))
                    {
                        this.dialogService.ShowLoading();

                        try
                        {
                            var pin = this.pageModel.Mapbox.CurrentCamera.Center;
                            var waypointModel = new Waypoint();
                            if (pin != null)
                            {
                                waypointModel.GeoCoordinate = new GeoCoordinate(pin);
                                this.eventHub.Publish(new WaypointMessage(WaypointMessageType.AddAtSpecifiedLocation, waypointModel));

                                waypointModel = await this.waypointService.CreateWaypointAtPositionAndSync(pin);
                                App.Localytics.TagEvent(AnalyticsEventTags.MapPage.AddedWaypoint);
                            }

                            await this.mainMapController.SelectOnMap(waypointModel, false);
                        }
                        catch
                        {
                            // Any failure hides the loading indicator before the alert. The
                            // finally block hides it again on every path.
                            this.dialogService.HideLoading();
                            this.dialogService.Alert(StringResources.TryAgainLater, StringResources.CreateWaypointError);
                        }
                        finally
                        {
                            this.dialogService.HideLoading();
                        }
                    }
                });
            }
        }
        
        public CommandEx ReportMapFeedbackCommand
        {
            get
            {
                return new CommandEx(async () =>
                {
                    if (await this.EnsureLoggedIn(StringResources.GuestLoginToReportMapFeedback))
                    {
                        this.pageModel.ShowSendFeedbackCommand.Execute();
                    }
                });
            }
        }

        public CommandEx ReportRidingConditionsCommand
        {
            get
            {
                return new CommandEx(async () =>
                {
                    if (await this.EnsureLoggedIn(StringResources.GuestLoginToReportRidingConditions))
                    {
                        // Subscribers receive this drawer as sender and a null coordinate.
                        this.StartRidingConditionReportEvent?.Invoke(this, null);
                    }
                });
            }
        }

        public override async Task OnNavigatedTo(object parameter)
        {
            App.Localytics.TagScreen(DrawerName);
            await Task.Delay(0);
        }

        private async Task<bool> EnsureLoggedIn(string message)
        {
            // Signed-in users pass straight through. Guests always get false, even when they
            // choose to log in, so the calling action does not run in this attempt.
            if (!this.pageModel.AuthenticationService.IsUserAuthenticated)
            {
                var loginPressed = await this.dialogService.ConfirmAsync(
                    message,
                    StringResources.GuestLoginTitleText,
                    StringResources.GuestLoginButtonText,
                    StringResources.GuestLoginContinueAsGuest);

                var localyticsData = new Dictionary<string, string>();
                if (loginPressed)
                {
                    localyticsData.Add("Selection", "Login");

                    this.pageModel.LoginCommand.Execute();
                }
                else
                {
                    localyticsData.Add("Selection", "Continue As Guest");
                }

                App.Localytics.TagEvent(AnalyticsEventTags.Authentication.AskToSignIn, localyticsData);

                // In both guest branches the drawer is closed by swapping in empty top and bottom
                // drawers.
                this.HideThisDrawer();
                return false;
            }

            return true;
        }

        private void HideThisDrawer()
        {
            PageNavigationHelper.NavigateToTopBottomMapDrawer<NoTopDrawerViewModel, NoBottomDrawerViewModel>(this.eventHub);
        }
    }
}
