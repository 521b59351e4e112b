/*
 * A home-page card that invites the user to claim ownership of the selected vehicle. It builds on
 * RideCommandCardViewModelBase, which loads the dismissed VINs and the rider id and drives
 * visibility. This subclass supplies its own persisted key for dismissed VINs, and it shows the
 * card only when the vehicle has an owner who is not the current user. It also decides where
 * Continue goes. If the selected garage member is a Vehicle, subscriptions are enabled and the
 * vehicle has no subscription, Continue opens an external page. Otherwise it opens one of two
 * activation modals, chosen by the rider-access feature flag.
 */
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace DalleVik.Portable.Models.HomePageCards.RideCommandPlus
{
    public class ClaimOwnershipCardViewModel : RideCommandCardViewModelBase, IClaimOwnershipCardViewModel
    {
        private readonly INavigationService navigationService;
        private readonly IConfigurationService configurationService;
        private readonly IFeatureService featureService;
        private readonly IGarageService garageService;

        /// <summary>
        /// Only the IND SKU reads "bike"; every other SKU reads "ride". The word is lowercased to
        /// fit inside the message sentence.
        /// </summary>
        public string VehicleType
        {
            get
            {
                if (AppConfig.AppSku != AppSku.IND)
                {
                    return StringResources.Ride.ToLower();
                }
                else
                {
                    return StringResources.Bike.ToLower();
                }
            }
        }

        /// <summary>
        /// VehicleType fills the first placeholder of the resource string, and the string is
        /// rebuilt on every read.
        /// </summary>
        public string ClaimOwnershipCardMessage => string.Format(StringResources.ActivateRideCommandPlusHome, VehicleType);

        public ClaimOwnershipCardViewModel(
            IEventHub eventHub,
            IRolesService rolesService,
            INavigationService navigationService,
            IConfigurationService configurationService,
            IAuthenticationService authenticationService,
            IFeatureService featureService,
            IGarageService garageService,
            IThreadInvocationHelper threadInvocationHelper)
            : base(eventHub, rolesService, authenticationService, threadInvocationHelper)
        {
            this.navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
            this.configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
            this.featureService = featureService ?? throw new ArgumentNullException(nameof(featureService));
            this.garageService = garageService ?? throw new ArgumentNullException(nameof(garageService));
        }

        /// <summary>
        /// This key is specific to this card, so dismissals made here are stored under their own
        /// persisted property.
        /// </summary>
        protected override async Task<IPersisted<System.Collections.Generic.IReadOnlyList<string>>> RetrievePersistedDismissedVinsAsync()
            => await configurationService.GetPersistedProperty<System.Collections.Generic.IReadOnlyList<string>>("DismissedClaimOwnershipCardVins");

        /// <summary>
        /// Adds conditions to the base rule: some rider must hold the owner grant, and that rider
        /// must not be the signed-in user. With no owner, or with the user as owner, the card
        /// hides.
        /// </summary>
        protected override bool GetUpdatedIsVisible()
            => base.GetUpdatedIsVisible()
            && HasOwner
            && !IsUserTheOwner;

        protected override async Task OnContinueAsync(object args)
        {
            // Reads garageService.SelectedGarageMember here, not the base class's SelectedVehicle.
            if (garageService.SelectedGarageMember is Vehicle vehicle && featureService.IsRideCommandPlusSubscriptionsEnabled())
            {
                // A null ConnectedVehicleData, a null list and an empty list all count as having
                // no subscription, and each sends the user to the external manage URL.
                if (vehicle.ConnectedVehicleData?.RideCommandPlusSubscriptions?.FirstOrDefault() == null)
                {
                    var manageSubscriptionsUrl = AppConfig.ManageRCPlusSubscriptionUrl;
                    await navigationService.NavigateToExternalUri(manageSubscriptionsUrl);
                }
                else
                {
                    // Both modals get IsPresentedModally = true; the flag only picks which page
                    // model opens.
                    if (featureService.IsRiderAccessEnabled())
                    {
                        await navigationService.NavigateToModal<RideCommandPlusActivationClaimOwnerPageModel>(new NavigationParameters { { "IsPresentedModally", true } }, true);
                    }
                    else
                    {
                        await navigationService.NavigateToModal<RideCommandPlusActivationPageModel>(new NavigationParameters { { "IsPresentedModally", true } }, true);
                    }
                }

            }
            else
            {
                // When the member is not a Vehicle or subscriptions are disabled, the subscription
                // check is skipped and the same flag-based choice of modal applies.
                if (featureService.IsRiderAccessEnabled())
                {
                    await navigationService.NavigateToModal<RideCommandPlusActivationClaimOwnerPageModel>(new NavigationParameters { { "IsPresentedModally", true } }, true);
                }
                else
                {
                    await navigationService.NavigateToModal<RideCommandPlusActivationPageModel>(new NavigationParameters { { "IsPresentedModally", true } }, true);
                }
            }
        }
    }
}
