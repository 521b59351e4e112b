/*
 * Drives a home-page card that either asks the vehicle owner to activate RideCommandPlus or shows
 * the state of the selected vehicle's subscription. ShouldShowSubscriptionStatus reads the feature
 * flag and the selected vehicle's first subscription. It sets the card's message and button text
 * and records two flags. GetUpdatedIsVisible calls it, so every visibility check also refreshes
 * that text and state. OnContinueAsync later reads the flags to choose between an owner alert, an
 * external subscription page, an activation popup or the in-app subscription page, so it relies on
 * a visibility check having run first.
 */
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.RideCommandPlus;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalleVik.Portable.Models.HomePageCards.RideCommandPlus
{       
    public class ActivateRideCommandPlusCardViewModel : RideCommandCardViewModelBase, IActivateRideCommandPlusCardViewModel, IEnableLogger
    {
        /// <summary>
        /// Width in days of the renewal window: an active subscription with 0 to 14 days left gets
        /// the renew button and the expiration message.
        /// </summary>
        private const int ExpirationDateDiffNotification = 14;

        private readonly INavigationService navigationService;
        private readonly IGarageService garageService;
        private readonly IConfigurationService configurationService;
        private readonly IUserDialogs userDialogs;
        private readonly IFeatureService featureService;

        /// <summary>
        /// Lower-cased noun put into the activation message: the IND app SKU gives bike, and any
        /// other SKU gives ride.
        /// </summary>
        public string VehicleType
        {
            get
            {
                if (AppConfig.AppSku == AppSku.IND)
                    return StringResources.Bike.ToLower();
                else
                    return StringResources.Ride.ToLower();
            }
        }

        /// <summary>
        /// Bound text. Like the other properties here, the setter raises no change notification
        /// when the new value is ordinally equal to the current one.
        /// </summary>
        public string ActivateRideCommandPlusMessage
        {
            get => _activateRideCommandPlusMessage;
            set
            {
                if (string.Equals(_activateRideCommandPlusMessage, value, StringComparison.Ordinal))
                    return;

                _activateRideCommandPlusMessage = value;
                RaisePropertyChanged();
            }
        }

        string _activateRideCommandPlusMessage;

        /// <summary>
        /// The Model Id of the vehicle
        /// </summary>
        /// <remarks>
        /// The VIN is unique and unknown to our customers. The ModelId will permit Navigation to identify the Range from that.
        /// </remarks>
        string VehicleModelId
        {
            get => _vehicleModelId;
            set
            {
                if (string.Equals(_vehicleModelId, value, StringComparison.Ordinal))
                    return;

                _vehicleModelId = value;
                RaisePropertyChanged();
            }
        }
        string _vehicleModelId;


        public string ActivateRideCommandPlusButtonText
        {
            get => _activateRideCommandPlusButtonText;
            set
            {
                if (string.Equals(_activateRideCommandPlusButtonText, value, StringComparison.Ordinal))
                    return;

                _activateRideCommandPlusButtonText = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Starts with the activate text, so the button has a label before any status check runs.
        /// </summary>
        string _activateRideCommandPlusButtonText = StringResources.ActivateRideCommandPlusButton;

        /// <summary>
        /// Both flags are written by ShouldShowSubscriptionStatus and read by OnContinueAsync to
        /// route a tap; noSubs is set when connected data has no subscription entry.
        /// </summary>
        bool noSubs = false;
        bool showSubscriptionStatus = false;

        /// <summary>
        /// Each service kept here is required, and a null one throws ArgumentNullException; the
        /// event hub, roles, authentication and threading helpers go to the base class.
        /// </summary>
        public ActivateRideCommandPlusCardViewModel(IEventHub eventHub, IRolesService rolesService, INavigationService navigationService, IGarageService garageService, IConfigurationService configurationService, IAuthenticationService authenticationService, IUserDialogs userDialogs, IThreadInvocationHelper threadInvocationHelper, IFeatureService featureService)
            : base(eventHub, rolesService, authenticationService, threadInvocationHelper)
        {
            this.navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
            this.configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
            this.garageService = garageService ?? throw new ArgumentNullException(nameof(garageService));
            this.userDialogs = userDialogs ?? throw new ArgumentNullException(nameof(userDialogs));
            this.featureService = featureService ?? throw new ArgumentNullException(nameof(featureService));
        }

        public bool ShouldShowSubscriptionStatus()
        {
            // Resets the message and button text to their defaults on every call, so renew or
            // expired text from an earlier state does not linger when the status changes.
            ActivateRideCommandPlusMessage = string.Format(StringResources.ActivateRideCommandPlusHome, VehicleType);
            ActivateRideCommandPlusButtonText = StringResources.ActivateRideCommandPlusButton;

            // With the subscription feature switched off, the card never shows a status.
            if (!featureService.IsRideCommandPlusSubscriptionsEnabled())
            {
                return showSubscriptionStatus = false;
            }

            var garageMember = garageService.SelectedGarageMember as Vehicle;

            // Only a selected Vehicle with connected data can show a status; any other selection
            // falls through to false.
            if (garageMember?.ConnectedVehicleData != null)
            {                
                // Only the first subscription in the list is examined.
                RcpSubscription rcpSubscription = garageMember.ConnectedVehicleData?.RideCommandPlusSubscriptions.FirstOrDefault();

                if (rcpSubscription == null)
                {
                    noSubs = true;
                }

                // A status is shown when the vehicle reports a valid subscription or when its
                // first subscription has expired.
                if (garageMember.ConnectedVehicleData.HasValidRideCommandPlusSubscription ||
                    (rcpSubscription != null && rcpSubscription.SubscriptionStatus.IsEqualTo(SubscriptionStatusEnum.EXPIRED, StringComparison.InvariantCultureIgnoreCase)))
                {
                    double daysUntilExpiration = garageMember.ConnectedVehicleData.RideCommandPlusSubscriptionDaysBeforeExpiration;
                    // Trial subscriptions that are neither active nor expired keep the activate
                    // button text.
                    if (!rcpSubscription.SubscriptionStatus.IsEqualTo(SubscriptionStatusEnum.ACTIVE, StringComparison.InvariantCultureIgnoreCase)
                        && !rcpSubscription.SubscriptionStatus.IsEqualTo(SubscriptionStatusEnum.EXPIRED, StringComparison.InvariantCultureIgnoreCase)
                        && rcpSubscription.IsTrialPeriod)
                    {
                        ActivateRideCommandPlusButtonText = StringResources.ActivateRideCommandPlusButton;
                    }
                    else if (rcpSubscription.SubscriptionStatus.IsEqualTo(SubscriptionStatusEnum.EXPIRED, StringComparison.InvariantCultureIgnoreCase))
                    {
                        ActivateRideCommandPlusButtonText = StringResources.SubscribeRideCommandPlusButton;
                    }
                    else if (rcpSubscription.SubscriptionStatus.IsEqualTo(SubscriptionStatusEnum.ACTIVE, StringComparison.InvariantCultureIgnoreCase) && daysUntilExpiration >= 0 && daysUntilExpiration <= ExpirationDateDiffNotification)
                    {
                        ActivateRideCommandPlusButtonText = StringResources.RenewRideCommandPlusButton;

                        // With 0.4 days left the message reads today; with 10 days left it reads
                        // on plus the period end date as month name and day; with 20 days left
                        // this branch is skipped and the learn-more button is shown.
                        string subscriptionPeriod = StringResources.Today.ToLower();
                        if (daysUntilExpiration >= 1)
                            subscriptionPeriod = string.Format("on " + rcpSubscription.CurrentPeriodEndDate?.Date.ToString("MMMM d"));

                        ActivateRideCommandPlusMessage = string.Format(StringResources.RideCommandPlusExpirationMessage, subscriptionPeriod);
                    }
                    else
                    {
                        // Any other status that reaches here, such as active with more than 14
                        // days left, gets the learn-more button text.
                        ActivateRideCommandPlusButtonText = StringResources.WarrantyExtendedLearnMore;
                    }

                    // The result is kept so OnContinueAsync can route the next tap.
                    return showSubscriptionStatus = true;
                }
            }

            return showSubscriptionStatus = false;
        }

        protected override async Task<IPersisted<IReadOnlyList<string>>> RetrievePersistedDismissedVinsAsync()
        {
            // Gives the base class the persisted list behind this card's dismissals, read from its
            // own configuration property.
            return await this.configurationService.GetPersistedProperty<IReadOnlyList<string>>("DismissedActivationCardVins");
        }

        protected override bool GetUpdatedIsVisible()
        {
            // This call also refreshes the card text and the flags that OnContinueAsync reads. A
            // status card shows whenever the selected vehicle has not been dismissed.
            if (this.ShouldShowSubscriptionStatus())
            {
                if (this.garageService.SelectedGarageMember is Vehicle selectedVehicle && !this.IsDismissed(selectedVehicle))
                    return true;
            }
            
            // Otherwise the activation prompt shows only when the base rules allow it and the
            // vehicle has no owner.
            var isVisible = base.GetUpdatedIsVisible() && !HasOwner;

            return isVisible;
        }

        protected override async Task OnContinueAsync(object args)
        {
            // An owner with no status to show gets an alert and no navigation.
            if (IsUserTheOwner && !showSubscriptionStatus)
            {
                await userDialogs.AlertAsync(StringResources.RCPlusActivationOwnerError, string.Empty, StringResources.OkString);
            }
            else if (!IsUserTheOwner && !showSubscriptionStatus)
            {
                // When the vehicle has no subscription on record, the user is sent to the external
                // subscription management URL and the popup is skipped.
                if (noSubs)
                {
                    var receivedUrl = AppConfig.ManageRCPlusSubscriptionUrl;

                    await this.navigationService.NavigateToExternalUri(receivedUrl);
                    return;
                }

                var garageMember = garageService.SelectedGarageMember as Vehicle; // Could also compare with SelectedMember if multi-select is allowed

                if (garageMember != null)
                {
                    // If no vehicle is selected, the model ID from an earlier tap is kept and
                    // passed to the popup.
                    VehicleModelId = garageMember.ModelId;
                }

                // Analytics failures are logged and swallowed so they cannot block the popup.
                try
                {
                    //log activate card tap
                    App.Localytics.TagEvent(AnalyticsEventTags.HomePage.TapActivateCard);
                }
                catch (Exception e)
                {
                    this.Log().Error(e, "Error logging analytics");
                }

                //launch modal
                await this.navigationService.NavigateToPopup<RideCommandPlusPopupPageModel>(new NavigationParameters
                {
                    { "IsNavigationModal", true },
                    { "IsNavigationRequired", true },
                    { "VehicleModelId", VehicleModelId }
                });
            }
            else
            {
                // A subscription status is showing, whether or not the user owns the vehicle, so
                // the in-app subscription page opens.
                await navigationService.NavigateTo<RideCommandPlusSubscriptionPageModel>(null);
            }
        }
    }
}
