/*
 * Backs a top map drawer that shows one group-ride rider. On navigation it turns the passed member
 * or status into fresh rider data from the group ride service, fills the contact phone and works
 * out whether the user follows that rider. Three event-hub subscriptions keep it current: tracker
 * updates re-fetch the rider and phone, location updates re-raise Tracker, and any state other
 * than authenticated closes the drawer. HandleDone removes all three by their stored tokens, and
 * the follow command toggles following through the service and swaps the button label.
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
    public class TrackerDrawerViewModel : TopDrawerViewModel, IEnableLogger
    {
        /// <summary>
        /// Token returned by the authentication-state subscription, kept so HandleDone can
        /// unsubscribe it and then cleared so it is not removed twice.
        /// </summary>
        private object authenticationStateChangedMessageToken;

        private MapPageModel pageModel;
        private CommandEx setFollowRiderCommand;
        private CommandEx openGroupRideDetailsCommand;

        private readonly IGroupRideService trackerService;

        public TrackerDrawerViewModel(
            MapPageModel pageModel,
            IGroupRideService trackerService,
            IMessagingService messagingService,
            IConfigurationService configurationService,
            IAuthenticationService authenticationService,
            IUserDialogs dialogService,
            IExternalShareService shareService,
            IEventHub eventHub,
            ITopDrawerNavigationService topDrawerNavigationService,
            ExternalContactViewModel externalContactViewModel,
            IFeatureService featureService,
            INavigationService navigationService,
            IThreadInvocationHelper threadHelper
            )
            : base(authenticationService, dialogService, configurationService, shareService, eventHub, topDrawerNavigationService, featureService, navigationService, threadHelper)
        {
            this.pageModel = pageModel;
            this.trackerService = trackerService;

            // The tracker-update handler does nothing until a Tracker has been chosen. After that,
            // each update re-fetches the rider by its own Guid, refreshes the shared phone and
            // recomputes the follow state.
            if (this.SubToken == null)
            {
                this.SubToken = this.eventHub
                    .SubscribeOnUiThread<TrackerUpdateMessage>(message =>
                    {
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
                        // Signing out, or any other state that is not Authenticated, closes the
                        // drawer.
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
        public GroupMember TrackerMember { get; set; }
        /// <summary>
        /// Computed from Tracker, so SetTracker raises change notifications for this and
        /// LastModifiedDate after it replaces Tracker.
        /// </summary>
        public string DisplayName => this.Tracker?.GetDescription() ?? string.Empty;
        public DateTime? LastModifiedDate => this.Tracker?.LocationTimestamp;

        /// <summary>
        /// Used when the rider could not be resolved, since OnNavigatedTo then keeps the passed
        /// GroupMember here so a name can still be shown.
        /// </summary>
        public string Name => this.TrackerMember?.GetDescription() ?? string.Empty;

        /// <summary>
        /// False whenever SetContactTrackerPhone stored an empty string, which happens when the
        /// rider does not share a phone or has none.
        /// </summary>
        public bool CanContact => !string.IsNullOrEmpty(this.ContactTracker.ExternalContactModel.Phone);

        public ExternalContactViewModel ContactTracker { get; set; }

        public bool IsUserFollowingRider { get; set; }

        /// <summary>
        /// True when OnNavigatedTo found the rider through the service, false when it fell back to
        /// TrackerMember.
        /// </summary>
        public bool Result { get; set; }

        public string ImageButtonText { get; set; }

        /// <summary>
        /// Created once and cached. The toggle asks the service afresh instead of reading
        /// IsUserFollowingRider, so it acts on the current leader; the label then shows the new
        /// state, for example unfollowing sets the Follow text.
        /// </summary>
        public CommandEx SetFollowRiderCommand =>
            this.setFollowRiderCommand ?? (this.setFollowRiderCommand = new CommandEx(_ =>
            {
                if (this.GetIsUserFollowingThisRider())
                {
                    this.trackerService.UnfollowLeader();
                    this.ImageButtonText = StringResources.TrackerDrawerFollowText.SkuCasing();
                }
                else
                {
                    this.trackerService.FollowLeader(this.Tracker);
                    this.ImageButtonText = StringResources.TrackerDrawerFollowingText.SkuCasing();
                }
            }, "SetFollowRiderCommand"));

        public CommandEx OpenGroupRideDetailsCommand =>
            this.openGroupRideDetailsCommand ?? (this.openGroupRideDetailsCommand = new CommandEx(async () =>
            {
                // Opens the read page for the service's active group, whichever rider is shown.
                await this.navigationService.NavigateTo<TrackerGroupReadPageModel>(this.trackerService.ActiveGroup);
            }));
#pragma warning restore CA1721 // Property names should not match get methods

        public override Task OnNavigatedTo(object parameter)
        {
            // Without a parameter the drawer alerts and hides itself. ShowError is async void, so
            // this returns before the alert is dismissed.
            if (parameter == null)
            {
                this.ShowError();
                return Task.CompletedTask;
            }

            if (this.UserPostitionUpdateToken == null)
            {
                this.UserPostitionUpdateToken = this.eventHub
                    .SubscribeOnUiThread<LocationUpdateMessage>(msg =>
                    {
                        this.RaisePropertyChanged(nameof(this.Tracker));
                    });
            }

            // A GroupMember supplies its Id and a GroupRideStatus its Guid. Any other type leaves
            // the string empty, so SetTracker falls back to the current Tracker's Guid, or fails
            // if there is none.
            var selectedTrackerGuid = string.Empty;
            var groupMember = parameter as GroupMember;
            if (groupMember != null)
            {
                selectedTrackerGuid = groupMember.Id.ToString();
            }
            else if (parameter is GroupRideStatus groupRideUpdate)
            {
                selectedTrackerGuid = groupRideUpdate.Guid.ToString();
            }
            this.Result = this.SetTracker(selectedTrackerGuid);

            // On failure TrackerMember holds the member, which is null when the parameter was a
            // GroupRideStatus. The phone is refreshed only for a resolved rider.
            if (!this.Result)
            {
                this.TrackerMember = groupMember;
            }
            else
            {
                this.SetContactTrackerPhone();
            }

            this.IsUserFollowingRider = this.GetIsUserFollowingThisRider();

            // The label is set from the current following state.
            if (!this.IsUserFollowingRider)
            {
                this.ImageButtonText = StringResources.TrackerDrawerFollowText.SkuCasing();
            }
            else
            {
                this.ImageButtonText = StringResources.TrackerDrawerFollowingText.SkuCasing();
            }

            return base.OnNavigatedTo(parameter);
        }

        protected override Task HandleDone()
        {
            // Each token is removed under its own message type and then cleared, so a second call
            // does nothing.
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

            return Task.CompletedTask;
        }

        private async void ShowError()
        {
            // The drawer is hidden only after the user dismisses the alert.
            await this.DialogService.AlertAsync(GlobalAlert.TrackerServiceLocateRiderOnMapError.GetDisplayValue(), StringResources.RiderNotFound, StringResources.OkString);
            PageNavigationHelper.HideTopMapDrawer(this.eventHub);
        }

        /// <summary>
        /// Compares the service's current leader, taken from the active update, with the shown
        /// rider by email. Returns false when there is no active update or no leader, and any
        /// exception is logged and also gives false.
        /// </summary>
        private bool GetIsUserFollowingThisRider()
        {
            var isFollowing = false;
            try
            {
                if (this.trackerService?.ActiveUpdate != null)
                {
                    if (this.trackerService?.Leader != null)
                    {
                        var leader = GroupRideServiceBase.GetLeader(this.trackerService.ActiveUpdate, this.trackerService.Leader);
                        isFollowing = leader != null && leader.Email == this.Tracker?.Email;
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Failed to determine if user is following the rider.");
            }
            return isFollowing;
        }

        /// <summary>
        /// Looks up fresh rider data by Guid string, defaulting to the current Tracker's Guid.
        /// Returns false without touching Tracker when nothing is selected or the service finds no
        /// rider, so the old Tracker stays in place.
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
        /// The phone is copied only when the rider shares it and it is non-empty. Otherwise an
        /// empty string is written, which clears any earlier rider's number.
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
            // Raised for the whole ContactTracker because Phone is set on its nested model.
            this.RaisePropertyChanged(nameof(this.ContactTracker));
        }
    }
}
