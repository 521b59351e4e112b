/*
 * Decides whether a home-page card that asks vehicle owners to add check-in contacts should show,
 * and handles its add and dismiss actions. InitializeAsync caches the rider id and runs
 * SetIsVisible. SetIsVisible runs again whenever the garage service reports a newly selected
 * member or the check-in contact service reports an update. The card shows only when it is not
 * dismissed, the feature flag is on, a Vehicle owned by the rider is selected, the rider has some
 * policy and has no contacts. Dismissing stores a preference flag and unsubscribes both events.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.ConnectedVehicle;
using Splat;

namespace DalleVik.Portable.Models
{
    /// <summary>
    /// Model for the check-in contacts card.
    /// </summary>
    public class CheckInContactsCardModel : BindableBase, IHomePageCard, IInitializeAsync, IEnableLogger
    {
        public const int OrderIndexDefault = 3;
        /// <summary>
        /// Preference key that IsCardDismissed reads and DismissCard sets to true.
        /// </summary>
        public const string IsCheckInContactsCardDismissedKey = "IsCheckInContactsCardDismissedKey";

        private readonly IFeatureService featureService;
        private readonly IAuthStateService authStateService;
        private readonly INavigationService navigationService;
        private readonly IXamarinEssentialsService xamarinEssentialsService;
        private readonly IConnectedVehicleService connectedVehicleService;
        private readonly IGarageService garageService;
        private readonly ICheckInContactService checkInContactService;
        private readonly IRolesService rolesService;

        private ICommand tappedCommand;
        private ICommand addContactCommand;
        private ICommand dismissCardCommand;

        private IGarageable selectedGarageMember;
        private string riderId;
        private bool isVisible;
        private int orderIndex = OrderIndexDefault;

        public CheckInContactsCardModel(IFeatureService featureService,
            IAuthStateService authStateService,
            INavigationService navigationService,
            IXamarinEssentialsService xamarinEssentialsService,
            IConnectedVehicleService connectedVehicleService,
            IGarageService garageService,
            ICheckInContactService checkInContactService,
            IRolesService rolesService)
        {
            this.featureService = featureService;
            this.authStateService = authStateService;
            this.navigationService = navigationService;
            this.xamarinEssentialsService = xamarinEssentialsService;
            this.connectedVehicleService = connectedVehicleService;
            this.garageService = garageService;
            this.checkInContactService = checkInContactService;
            this.rolesService = rolesService;
            // These subscriptions stay until DismissCard removes them, so visibility is
            // re-evaluated on each garage selection change or contact update.
            this.garageService.OnSelectedGarageMemberChanged += GarageService_OnSelectedGarageMemberChanged;
            this.checkInContactService.OnCheckInContactUpdated += CheckInContactService_OnCheckInContactUpdated;
        }

        public bool IsVisible
        {
            get { return isVisible; }
            protected set { SetProperty(ref isVisible, value); }
        }

        /// <summary>
        /// The card never reports a loading state.
        /// </summary>
        public bool IsLoading => false;

        public int OrderIndex
        {
            get { return orderIndex; }
            protected set { SetProperty(ref orderIndex, value); }
        }

        /// <summary>
        /// Read from preferences on every access rather than cached, and false when the key was
        /// never written.
        /// </summary>
        public bool IsCardDismissed => xamarinEssentialsService.PreferencesGet(IsCheckInContactsCardDismissedKey, false);

        /// <summary>
        /// Lazily created once; tapping the card body does nothing.
        /// </summary>
        public ICommand TappedCommand => tappedCommand ??= new CommandEx(() => { });

        public ICommand AddContactCommand => addContactCommand ??= new CommandEx(NavigateToCheckInContactsPageAsync);

        public ICommand DismissCardCommand => dismissCardCommand ??= new CommandEx(DismissCard);

        public async Task InitializeAsync()
        {
            var profile = authStateService.CurrentAuthenticatedUser?.Profile;
            // May be null when no user is authenticated; SetIsVisible tries again to read it from
            // the current profile.
            riderId = profile?.RiderId;
            await SetIsVisible();
        }

        private async Task SetIsVisible()
        {
            // Ensure you have the garage member set before any business logic
            if (selectedGarageMember == null)
            {
                // Falls back to the service only when no member has been stored yet, so a member
                // already supplied by the change event is kept.
                selectedGarageMember = garageService.SelectedGarageMember;
            }

            var shouldBeVisible = false;
            try
            {
                if (!IsCardDismissed && featureService.IsCheckInContactsEnabled())
                {
                    if (selectedGarageMember is Vehicle vehicle)
                    {
                        if (string.IsNullOrEmpty(riderId))
                        {
                            var profile = authStateService.CurrentAuthenticatedUser?.Profile;
                            riderId = profile?.RiderId;
                        }

                        if (vehicle.ConnectedVehicleData?.VehiclePolicy == null)
                        {
                            // Awaited when the vehicle has no policy loaded; its return value is
                            // not used here.
                            await rolesService.GetVehiclePolicy(vehicle.Vin);
                        }

                        // If Rider is a Vehicle Owner
                        if ((selectedGarageMember?.ConnectedDataProperties as ISecurityAwareConnectedData)?.IsUserOwner(riderId) == true)
                        {
                            // Fetches every contact, then keeps only those whose RiderId matches
                            // the cached rider.
                            var cards = await checkInContactService.GetCheckInContacts();

                            var riderCheckInContacts = cards.Where(c => c.RiderId == riderId);
                            // The card shows only if this is true and no contact matches. For
                            // example, with a policy and zero matching contacts it shows, but one
                            // matching contact hides it. Where never returns null, so the
                            // null-conditional test reduces to a plain !Any().
                            var userHasAnyPolicy = await rolesService.UserHasAnyPolicy(riderId);

                            // Set Visible if card is not dismissed
                            // And User is a vehicle owner for the selected vehicle
                            // And User doesn't have any check-in contacts
                            shouldBeVisible = userHasAnyPolicy && !riderCheckInContacts?.Any() == true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure leaves shouldBeVisible false, and the finally block still assigns
                // IsVisible.
                this.Log().Error(ex, "Failed to set IsVisible property; defaulting to false.");
            }
            finally
            {
                // When subscriptions are enabled and the vehicle is connected-eligible, a valid
                // RideCommand Plus subscription is also required. For example, a card that would
                // otherwise show but has no valid subscription ends hidden. In every other case
                // shouldBeVisible is used unchanged.
                if (shouldBeVisible && featureService.IsRideCommandPlusSubscriptionsEnabled()
                    && selectedGarageMember is Vehicle vehicle && vehicle?.IsConnectedEligible == true)
                {
                    IsVisible = vehicle?.ConnectedVehicleData?.HasValidRideCommandPlusSubscription == true;
                }
                else
                {
                    IsVisible = shouldBeVisible;
                }
            }
        }

        private async Task NavigateToCheckInContactsPageAsync()
        {
            try
            {
                // Passes the cached rider id under the "RiderId" key, which may still be null.
                await navigationService.NavigateTo<CheckInContactsPageModel>(new NavigationParameters { { "RiderId", riderId } });
            }
            catch (Exception ex)
            {
                // Navigation failures are logged at Info level and swallowed.
                this.Log().Info(ex, $"Error navigation to Check-In Contacts Page");
            }
        }

        private void DismissCard()
        {
            // Hides the card at once, then persists the flag so later evaluations keep it hidden.
            // It also detaches both handlers so no event can make it visible again.
            IsVisible = false;
            xamarinEssentialsService.PreferencesSet(IsCheckInContactsCardDismissedKey, true);
            garageService.OnSelectedGarageMemberChanged -= GarageService_OnSelectedGarageMemberChanged;
            checkInContactService.OnCheckInContactUpdated -= CheckInContactService_OnCheckInContactUpdated;
        }

        /// <summary>
        /// Async void event handler. A null member hides the card but leaves the previously stored
        /// selectedGarageMember unchanged.
        /// </summary>
        private async void GarageService_OnSelectedGarageMemberChanged(object sender, IGarageable garageMember)
        {
            if (garageMember is not null)
            {
                selectedGarageMember = garageMember;
                await SetIsVisible();
            }
            else
            {
                IsVisible = false;
            }
        }

        private async void CheckInContactService_OnCheckInContactUpdated(object sender, CheckInContact e)
        {
            // Any contact update triggers a full re-evaluation, including the service calls in
            // SetIsVisible.
            await SetIsVisible();
        }
    }
}
