/*
 * Backs the "more" menu page: it exposes the current ride type, the ride-recording state, the
 * external links and whether check-in contacts are visible, and it turns taps on menu items into
 * navigation. Each navigation to the page reads the current ride type and recording state,
 * subscribes to ride-type changes and event-hub messages, and asks the roles service whether the
 * signed-in rider holds any vehicle policy. That ownership flag is queried again when
 * authentication state changes or the roles service reports a policy update. Taps are gated by a
 * busy flag, and every tap that reaches the switch ends with an analytics tag, a 500 ms delay and
 * hiding the loading dialog.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using LocalyticsXamarin.Forms;
using RoleService.Contracts;
using Splat;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// AuthenticationService, eventHub, LoginCommand, PresentPageAsModalNavParam and
    /// HandleNavigationError are used here but not declared in this class, so they are inherited
    /// through LoginPageModel.
    /// </summary>
    public class MorePageModel : LoginPageModel
    {
        private readonly ILocalyticsXamarinForms localytics;
        private readonly IRideService rideService;
        private readonly IUserDialogs dialogService;
        private readonly IRideTypeService rideTypeService;
        private readonly IGarageService garageService;
        private readonly INavigationService navigationService;
        private readonly IFeatureService featureService;
        private readonly IRolesService rolesService;
        private readonly IMainMapController mainMapController;

        /// <summary>
        /// Both tokens stay null until the first subscription, so SubscribeToMessages subscribes
        /// only once however many times the page is navigated to.
        /// </summary>
        private object rideRecordingMessageToken;
        private object authenticationChangedMessageToken;

        /// <summary>
        /// Set before the first await in OnItemTappedAsync and cleared only after the 500 ms delay,
        /// so taps arriving in that window are dropped.
        /// </summary>
        private bool itemTappedIsBusy = false;

        private CommandEx itemTappedCommand;

        /// <summary>
        /// Set on navigation and on policy updates; the authentication-changed handler reuses this
        /// cached value rather than reading the profile again.
        /// </summary>
        private string riderId;

        private AppSku rideType;

        private bool isRideRecording;

        private IEnumerable<MoreTab.IMoreTabExternalLinkViewModel> externalLinks;

        private bool isUserOwnerOfAnyVehicles;

        public AppSku RideType
        {
            get => rideType;
            set
            {
                if (rideType == value)
                {
                    return;
                }

                rideType = value;

                RaisePropertyChanged(nameof(RideType));
            }
        }

        public bool IsRideRecording
        {
            get => isRideRecording;
            set
            {
                if (isRideRecording == value)
                {
                    return;
                }

                isRideRecording = value;

                RaisePropertyChanged(nameof(IsRideRecording));
            }
        }

        public IEnumerable<MoreTab.IMoreTabExternalLinkViewModel> ExternalLinks
        {
            get => externalLinks;
            set
            {
                // Equals(object, object) compares references unless the sequence type overrides
                // Equals, so a new sequence holding the same links still raises PropertyChanged.
                if (Equals(ExternalLinks, value))
                {
                    return;
                }

                externalLinks = value;

                RaisePropertyChanged(nameof(ExternalLinks));
            }
        }

        /// <summary>
        /// Created on first read and reused on every later read.
        /// </summary>
        public CommandEx ItemTappedCommand => itemTappedCommand
            ?? (itemTappedCommand = new CommandEx(OnItemTappedAsync));

        public bool IsUserOwnerOfAnyVehicles
        {
            get => isUserOwnerOfAnyVehicles;
            set
            {
                if(isUserOwnerOfAnyVehicles == value)
                {
                    return;
                }

                isUserOwnerOfAnyVehicles = value;

                // IsCheckInContactsVisible is derived from this flag and has no backing field, so
                // its change must be raised here.
                RaisePropertyChanged(nameof(IsCheckInContactsVisible));
                RaisePropertyChanged(nameof(IsUserOwnerOfAnyVehicles));
            }
        }

        /// <summary>
        /// The feature check runs on every read; only changes to IsUserOwnerOfAnyVehicles notify
        /// the view.
        /// </summary>
        public bool IsCheckInContactsVisible => featureService.IsCheckInContactsEnabled() && IsUserOwnerOfAnyVehicles;

        public MorePageModel(
            ILocalyticsXamarinForms localytics,
            IEnumerable<MoreTab.IMoreTabExternalLinkViewModel> externalLinks,
            IRideService rideService,
            IUserDialogs dialogService,
            IEventHub eventHubService,
            IRideTypeService rideTypeService,
            IGarageService garageService,
            IAuthenticationService authService,
            INavigationService navigationService,
            IFeatureService featureService,
            IRolesService rolesService,
            IMainMapController mainMapController)
        : base(authService, eventHubService)
        {
            this.localytics = localytics;
            // Goes through the property setter, so PropertyChanged is raised during construction;
            // a null sequence throws, while the other dependencies are stored without checks.
            ExternalLinks = externalLinks ?? throw new ArgumentNullException(nameof(externalLinks));
            this.rideService = rideService;
            this.dialogService = dialogService;
            this.rideTypeService = rideTypeService;
            this.garageService = garageService;
            this.navigationService = navigationService;
            this.featureService = featureService;
            this.rolesService = rolesService;
            this.mainMapController = mainMapController;

            // Subscribed in the constructor, so policy updates are handled whether or not the page
            // has been navigated to.
            this.rolesService.OnVehiclePolicyUpdated += RolesService_OnVehiclePolicyUpdated;
        }

        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            // Snapshots are taken before subscribing, and later changes then arrive through the
            // handlers.
            RideType = rideTypeService.CurrentRideType;
            IsRideRecording = rideService.GetIsRecording();
            rideTypeService.RideTypeChanged += OnRideTypeChangedHandler;
            SubscribeToMessages();
            riderId = AuthenticationService.CurrentAuthenticatedUserProfile?.RiderId;
            // Awaited before base.OnNavigatedTo, so the base handling runs only once the ownership
            // query has finished; a null riderId is passed through as is.
            IsUserOwnerOfAnyVehicles = await rolesService.UserHasAnyPolicy(riderId);
            await base.OnNavigatedTo(navEventArgs);
        }

        private void OnRideTypeChangedHandler(object sender, AppSku e)
        {
            RideType = e;
        }

        private void SubscribeToMessages()
        {
            if (rideRecordingMessageToken == null)
            {
                rideRecordingMessageToken = eventHub
                    .SubscribeOnUiThread<RideRecordingMessage>(RideRecordingMessageHandler);
            }

            if (authenticationChangedMessageToken == null)
            {
                // An async lambda, so the ownership query finishes after the subscribed callback
                // has returned.
                authenticationChangedMessageToken = eventHub.SubscribeOnUiThread<AuthenticationStateChangedMessage>(async (msg) =>
                {
                    IsUserOwnerOfAnyVehicles = await rolesService.UserHasAnyPolicy(riderId);
                });
            }
        }

        private void RideRecordingMessageHandler(RideRecordingMessage msg)
        {
            IsRideRecording = msg.IsRecording;
        }

        private async Task OnItemTappedAsync(object arg)
        {
            if (arg == null || itemTappedIsBusy)
            {
                return;
            }

            // Accepts a NavAction directly or any object whose ToString parses as one, e.g. the
            // string "Garage" becomes NavAction.Garage; anything else is ignored before the busy
            // flag is set.
            if (!(arg is NavAction navAction) && !Enum.TryParse(arg.ToString(), out navAction))
            {
                return;
            }

            try
            {
                itemTappedIsBusy = true;

                // Only GroupRide gets its own loading text; every other action shows loading with
                // a null message.
                var dialogMessage = navAction == NavAction.GroupRide ? StringResources.LoadingGroupRideText : null;
                dialogService.ShowLoading(dialogMessage);

                switch (navAction)
                {
                    case NavAction.Garage:
                        // Garage replaces the initial loading text with the dotted one.
                        dialogService.ShowLoading(StringResources.LoadingWithDots);
                        var garageResult = await navigationService.NavigateTo<GarageHomePageModel>();
                        if (!garageResult.Success)
                        {
                            // Loading is hidden before the exception is passed to
                            // HandleNavigationError, again after the if, and once more in finally.
                            dialogService.HideLoading();
                            await HandleNavigationError(null, null, garageResult.Exception);
                        }

                        dialogService.HideLoading();
                        break;
                    case NavAction.TrackRide:
                        await OnTrackRideItemTappedAsync();
                        break;
                    case NavAction.NearbyDealers:
                        await navigationService.NavigateToModal<DealersListPageModel>(PresentPageAsModalNavParam, true);
                        break;
                    case NavAction.GroupRide:
                        localytics.TagEvent(AnalyticsEventTags.GroupRidePage.MorePageGroupRideTapped);
                        await navigationService.NavigateToModal<GroupRidePageModel>(PresentPageAsModalNavParam, true);
                        break;
                    case NavAction.CheckinContacts:
                        // This local hides the riderId field and is read fresh from the profile;
                        // it is null when no user profile is present.
                        var riderId = AuthenticationService.CurrentAuthenticatedUserProfile?.RiderId;
                        await navigationService.NavigateTo<CheckInContactsPageModel>(new NavigationParameters()
                        {
                            { "FromPageModelType", nameof(MorePageModel) },
                            { "RiderId", riderId }
                        });
                        break;
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed, so a failed tap still reaches the finally
                // block and is not rethrown to the command.
                this.Log().Error(e, "Failed on item tapped event.");
            }
            finally
            {
                // navAction is always assigned here, because the try is only entered after the
                // type check or the parse has succeeded.
                localytics.TagEvent(AnalyticsEventTags.MoreMenu.TapItem, new Dictionary<string, string>
                {
                    { "item name", navAction.ToString() }
                });

                // Keeps the busy flag set and the loading dialog up for half a second after the
                // action, which drops rapid repeated taps.
                await Task.Delay(500);
                dialogService.HideLoading();
                itemTappedIsBusy = false;
            }
        }

        private async Task OnTrackRideItemTappedAsync()
        {
            // The map is shown and tracking tried only if the user is authenticated once the
            // prompt is done.
            if (await EnsureLoggedInOrPromptUser())
            {
                await mainMapController.ShowMap();
                await TryStartTrackingRideAsync();
            }
        }

        private async Task TryStartTrackingRideAsync()
        {
            // An already-running recording is left alone, and nothing is tagged in that case.
            if (!rideService.GetIsRecording())
            {
                try
                {
                    localytics.TagEvent(AnalyticsEventTags.TrackedRidesListPage.TrackRide);

                    await rideService.StartRecording();
                }
                catch (DalleVik.Portable.UserReadyException ex)
                {
                    // UserReadyException carries a title and a message that are shown to the user
                    // as an alert.
                    await dialogService.AlertAsync(ex.Message, ex.Title);
                }
                catch (PermissionDeniedException)
                {
                }
            }
        }

        private async Task<bool> EnsureLoggedInOrPromptUser()
        {
            if (!AuthenticationService.IsUserAuthenticated)
            {
                if (await dialogService.ConfirmAsync(
                    StringResources.GuestLoginToTrackRides,
                    StringResources.GuestLoginTitleText,
                    StringResources.GuestLoginButtonText,
                    StringResources.GuestLoginContinueAsGuest))
                {
                    // The login command is started without being awaited, so the check below reads
                    // the authentication state right after Execute returns.
                    LoginCommand.Execute(default);
                }
            }

            return AuthenticationService.IsUserAuthenticated;
        }

        /// <summary>
        /// An async void event handler, so exceptions from the ownership query are not returned to
        /// the roles service; it refreshes the cached riderId before querying.
        /// </summary>
        private async void RolesService_OnVehiclePolicyUpdated(object sender, VehiclePolicyContract e)
        {
            riderId = AuthenticationService.CurrentAuthenticatedUserProfile?.RiderId;
            IsUserOwnerOfAnyVehicles = await rolesService.UserHasAnyPolicy(riderId);
        }
    }
}
