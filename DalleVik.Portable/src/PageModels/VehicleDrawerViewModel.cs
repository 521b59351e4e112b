/*
 * Backs a top map drawer that shows a connected vehicle together with the group-ride rider it
 * belongs to. Navigation passes a Tuple of Vehicle and GroupRideStatus: the vehicle is stored in
 * the base Model, the rider is re-fetched from the group ride service, and the contact phone and
 * follow state are derived from it. Event-hub subscriptions refresh the rider on tracker updates,
 * re-raise Tracker on location updates and close the drawer when authentication is lost.
 * HandleDone removes them before the base cleanup runs, and a missing vehicle or rider shows an
 * alert and hides the drawer.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.GroupRide;
using DalleVik.Portable.Services.Share;
using Splat;

namespace DalleVik.Portable.PageModels
{
    public class VehicleDrawerViewModel : TopDrawerViewModel
    {
        /// <summary>
        /// Token of the authentication-state subscription, kept for UnsubscribeMessages and cleared
        /// there.
        /// </summary>
        private object authenticationStateChangedMessageToken;

        private CommandEx openGroupRideDetailsCommand;
        private CommandEx setFollowRiderCommand;

        private readonly IGroupRideService trackerService;

        public VehicleDrawerViewModel(
            IGroupRideService trackerService,
            IMessagingService messagingService,
            IConfigurationService configurationService,
            IAuthenticationService authenticationService,
            IUserDialogs dialogService,
            IExternalShareService shareService,
            IEventHub eventHub,
            ITopDrawerNavigationService topDrawerNavigationService,
            IFeatureService featureService,
            INavigationService navigationService,
            ExternalContactViewModel externalContactViewModel,
            IThreadInvocationHelper threadHelper)
            : base(authenticationService, dialogService, configurationService, shareService, eventHub, topDrawerNavigationService, featureService, navigationService, threadHelper)
        {
            this.trackerService = trackerService;

            if (this.SubToken == null)
            {
                this.SubToken = this.eventHub
                    .SubscribeOnUiThread<TrackerUpdateMessage>(message =>
                    {
                        // Updates that arrive before a rider is set are ignored. After that, each
                        // one re-fetches the rider by its Guid and refreshes the phone and follow
                        // state.
                        if (this.Tracker == null)
                        {
                            return;
                        }

                        this.SetTracker();
                        this.SetContactTrackerPhone();
                        this.IsUserFollowingRider = this.GetIsUserFollowingThisRider();
                    });
            }

            if (this.authenticationStateChangedMessageToken == null)
            {
                this.authenticationStateChangedMessageToken = eventHub
                    .SubscribeOnUiThread<AuthenticationStateChangedMessage>(msg =>
                    {
                        // Losing the authenticated state closes the drawer through the base close
                        // command.
                        if (msg.NewAuthenticationState != AuthenticationState.Authenticated)
                        {
                            this.CloseDrawerCommand.Execute(null);
                        }
                    });
            }

            this.ContactTracker = externalContactViewModel;
        }

#pragma warning disable CA1721 // Property names should not match get methods
        public object SubToken { get; private set; }
        public object UserPostitionUpdateToken { get; private set; }

        public GroupRideStatus Tracker { get; set; }

        public string DisplayName => this.Tracker?.GetDescription() ?? string.Empty;
        public DateTime? LastModifiedDate => this.Tracker?.LocationTimestamp;

        /// <summary>
        /// Empty after SetContactTrackerPhone whenever the rider does not share a phone, which
        /// hides the contact option.
        /// </summary>
        public bool CanContact => !string.IsNullOrEmpty(this.ContactTracker.ExternalContactModel.Phone);

        public ExternalContactViewModel ContactTracker { get; set; }

        public bool IsUserFollowingRider { get; set; }

        public string ImageButtonText { get; set; }

        /// <summary>
        /// Cached on first use. The toggle decides from a fresh leader check rather than the
        /// IsUserFollowingRider flag, then sets the label to the new state.
        /// </summary>
        public CommandEx SetFollowRiderCommand => this.setFollowRiderCommand
            ?? (this.setFollowRiderCommand = new CommandEx(() =>
            {
                if (this.GetIsUserFollowingThisRider())
                {
                    this.trackerService.UnfollowLeader();
                    ImageButtonText = StringResources.TrackerDrawerFollowText.SkuCasing();
                }
                else
                {
                    this.trackerService.FollowLeader(this.Tracker);
                    ImageButtonText = StringResources.TrackerDrawerFollowingText.SkuCasing();
                }
            }, "SetFollowRiderCommand"));

        public CommandEx OpenGroupRideDetailsCommand => this.openGroupRideDetailsCommand
            ?? (this.openGroupRideDetailsCommand = new CommandEx(async () =>
            {
                // Navigates to the service's active group, not to anything tied to the shown
                // vehicle.
                await this.navigationService.NavigateTo<TrackerGroupReadPageModel>(this.trackerService.ActiveGroup);
            }));
#pragma warning restore CA1721 // Property names should not match get methods

        /// <summary>
        /// Each of these is derived from SelectedVehicle, which is why its setter raises a change
        /// for every one of them.
        /// </summary>
        public string SelectedVehicleName => this.SelectedVehicle?.Name ?? string.Empty;

        public ConnectedVehicleData SelectedConnectedVehicleData => this.SelectedVehicle?.ConnectedVehicleData;

        public DateTime? SelectedVehicleDataTimestamp => this.SelectedConnectedVehicleData?.TimeStamp;

        public ILatLon SelectedConnectedVehicleCoordinates => this.SelectedConnectedVehicleData?.LastRecordedLocation;

        /// <summary>
        /// Two nulls count as the same, so this is false when both vehicle and rider are missing.
        /// </summary>
        public bool IsHandleAndVehicleNameNotTheSame => this.SelectedVehicle?.Name != this.Tracker?.Handle;

        public Vehicle SelectedVehicle
        {
            // The vehicle lives in the base Model, and a model that is not a Vehicle reads as
            // null.
            get => this.Model as Vehicle;
            set
            {
                // Setting an equal vehicle returns before any notification is raised.
                if (object.Equals(this.SelectedVehicle, value))
                {
                    return;
                }

                this.Model = value;
                this.RaisePropertyChanged(() => this.SelectedVehicleName);
                this.RaisePropertyChanged(() => this.SelectedConnectedVehicleData);
                this.RaisePropertyChanged(() => this.SelectedVehicleDataTimestamp);
                this.RaisePropertyChanged(() => this.SelectedConnectedVehicleCoordinates);
                this.RaisePropertyChanged(() => this.IsHandleAndVehicleNameNotTheSame);
                this.RaisePropertyChanged(() => this.SelectedVehicle);
            }
        }

        public override async Task OnNavigatedTo(object parameter)
        {
            // Awaiting a zero delay completes at once, so the rest of the method runs without
            // yielding.
            await Task.Delay(0);

            // Any other parameter keeps the vehicle and rider from an earlier navigation, so the
            // null checks below then test those values.
            if (parameter is Tuple<Vehicle, GroupRideStatus> parameterPack)
            {
                this.SelectedVehicle = parameterPack.Item1;
                this.Tracker = parameterPack.Item2;
            }

            // The vehicle is checked first, so when both are missing the vehicle-not-found alert
            // is the one shown.
            if (this.SelectedVehicle == null)
            {
                this.ShowError(false);
                return;
            }

            if (this.Tracker == null)
            {
                this.ShowError(true);
                return;
            }

            // The location subscription is made only once both a vehicle and a rider are present.
            if (this.UserPostitionUpdateToken == null)
            {
                this.UserPostitionUpdateToken = this.eventHub
                    .SubscribeOnUiThread<LocationUpdateMessage>(msg =>
                    {
                        this.RaisePropertyChanged(nameof(this.Tracker));
                    });
            }

            // SetTracker replaces the passed status with the service's data for the same Guid. If
            // the service no longer knows the rider, the drawer closes with the rider-not-found
            // alert.
            if (!this.SetTracker())
            {
                this.ShowError(true);
                return;
            }

            this.SetContactTrackerPhone();
            this.IsUserFollowingRider = this.GetIsUserFollowingThisRider();

            if (!this.IsUserFollowingRider)
            {
                // The Follow label is set here. When already following, the Following label is set
                // below.
                this.ImageButtonText = StringResources.TrackerDrawerFollowText.SkuCasing();
            }
            else
            {
                this.ImageButtonText = StringResources.TrackerDrawerFollowingText.SkuCasing();
            }
        }

        protected override Task HandleDone()
        {
            // Subscriptions are dropped before the base class does its own cleanup.
            this.UnsubscribeMessages();

            return base.HandleDone();
        }

        /// <summary>
        /// Each subscription is removed under its message type and its token cleared, so a repeated
        /// call does nothing.
        /// </summary>
        private void UnsubscribeMessages()
        {
            if (this.SubToken != null)
            {
                this.eventHub.Unsubscribe<TrackerUpdateMessage>(this.SubToken);
                this.SubToken = null;
            }

            if (this.UserPostitionUpdateToken != null)
            {
                this.eventHub.Unsubscribe<LocationUpdateMessage>(this.UserPostitionUpdateToken);
                this.UserPostitionUpdateToken = null;
            }

            if (this.authenticationStateChangedMessageToken != null)
            {
                this.eventHub.Unsubscribe<AuthenticationStateChangedMessage>(this.authenticationStateChangedMessageToken);
                this.authenticationStateChangedMessageToken = null;
            }

        }

        /// <summary>
        /// noGroupRideRider picks the rider-not-found text and false picks the vehicle-not-found
        /// text. The drawer is hidden after the alert is dismissed, but being async void, callers
        /// return without waiting.
        /// </summary>
        private async void ShowError(bool noGroupRideRider)
        {
            if (noGroupRideRider)
            {
                await this.DialogService.AlertAsync(GlobalAlert.TrackerServiceLocateRiderOnMapError.GetDisplayValue(), StringResources.RiderNotFound, StringResources.OkString);
            }
            else
            {
                await DialogService.AlertAsync(GlobalAlert.TrackerServiceLocateRiderOnMapError.GetDisplayValue(), StringResources.VehicleNotFound, StringResources.OkString);
            }
            PageNavigationHelper.HideTopMapDrawer(this.eventHub);
        }

        /// <summary>
        /// Compares the service's current leader with the shown rider by email. OnNavigatedTo calls
        /// it only after Tracker has been checked and resolved.
        /// </summary>
        private bool GetIsUserFollowingThisRider()
        {
            var leader = GroupRideServiceBase.GetLeader(this.trackerService.ActiveUpdate, this.trackerService.Leader);
            return leader != null && leader.Email == this.Tracker.Email;
        }

        /// <summary>
        /// Refreshes Tracker from the service by Guid, defaulting to the current Tracker's own
        /// Guid. Returns false and leaves Tracker unchanged when no rider is set or the service
        /// returns none.
        /// </summary>
        private bool SetTracker(String trackerGuidString = null)
        {
            if (string.IsNullOrEmpty(trackerGuidString))
            {
                if (this.Tracker == null)
                {
                    return false;
                }

                trackerGuidString = this.Tracker.Guid.ToString();
            }

            var selectedTracker = this.trackerService.GetNearbyRiderInfo(trackerGuidString);
            if (selectedTracker != null)
            {
                this.Tracker = selectedTracker;
                this.RaisePropertyChanged(nameof(this.LastModifiedDate));
                this.RaisePropertyChanged(nameof(this.DisplayName));
                return true;
            }

            return false;

        }

        /// <summary>
        /// Writes the rider's phone only when it is shared and non-empty, otherwise an empty
        /// string, so a previous rider's number never lingers.
        /// </summary>
        private void SetContactTrackerPhone()
        {
            if (this.Tracker == null)
            {
                return;
            }

            String phoneNumber = String.Empty;

            if (this.Tracker.IsPhoneShared && !string.IsNullOrEmpty(this.Tracker.Phone))
            {
                phoneNumber = this.Tracker.Phone;
            }

            this.ContactTracker.ExternalContactModel.Phone = phoneNumber;
            // Notification goes out on ContactTracker because the change is inside its nested
            // model.
            this.RaisePropertyChanged(nameof(this.ContactTracker));
        }
    }
}
