/*
 * Handles a device-installed push by looking up the vehicle's role policy and choosing a page
 * based on ownership. On every call the policy is fetched from the roles service and classified in
 * one of three ways: no owner, the signed-in rider as owner, or another rider as owner. The garage
 * vehicle with the matching VIN is then selected and the page is chosen from that classification.
 * Although the class derives from PageModelBase, it is used as a push handler through HandleAsync.
 */
using Acr.UserDialogs;
using MongoDB.Bson;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using RoleService.Contracts;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace DalleVik.Portable.Models.Notifications.PushNotificationHandlers
{
    public class TalvitraDeviceInstalledNotificationHandler : PageModelBase, ITalvitraDeviceInstalledNotificationHandler
    {
        private readonly INavigationService navigationService;
        private readonly IGarageService garageService;
        private readonly IUserDialogs userDialogs;
        private readonly IRolesService rolesService;
        private readonly IAuthStateService authStateService;
        /// <summary>
        /// Holds the policy fetched by the latest HandleAsync call and is reset at the start of
        /// each call.
        /// </summary>
        private VehiclePolicyContract vehiclePolicy;

        private INavigationResult navResult;
        private INavigationResult NavResult
        {
            get => navResult;
            set
            {
                if (Equals(navResult, value))
                {
                    return;
                }

                navResult = value;
                RaisePropertyChanged(nameof(NavResult));
            }
        }

        public TalvitraDeviceInstalledNotificationHandler(
            INavigationService navigationService,
            IGarageService garageService,
            IUserDialogs userDialogs,
            IRolesService rolesService,
            IAuthStateService authStateService)
        {
            this.navigationService = navigationService;
            this.garageService = garageService;
            this.userDialogs = userDialogs;
            this.rolesService = rolesService;
            this.authStateService = authStateService;
        }


        public async Task HandleAsync(TalvitraDeviceInstalledNotification notification)
        {
            if (string.IsNullOrEmpty(notification.VIN))
            {
                return;
            }

            // Get role service information
            var authState = authStateService.CurrentAuthenticatedUser;
            var profile = authState?.Profile;
            var otherIsOwner = false;
            var isOwner = false;
            var noOwner = false;

            // Cleared first, so the check below always calls the roles service for this VIN.
            vehiclePolicy = null;

            // If vehiclePolicy == null, make role service call
            if (vehiclePolicy == null)
            {
                vehiclePolicy = await rolesService.GetVehiclePolicy(notification.VIN);
            }

            // A missing policy, or a policy whose owner grant has no rider id, counts as no owner.
            // Otherwise the owner is compared with the signed-in rider's id.
            if (vehiclePolicy == null)
            {
                noOwner = true;
            }
            else if (vehiclePolicy.OwnerGrant?.RiderId != null)
            {
                isOwner = vehiclePolicy.IsVehicleOwner(new ObjectId(profile?.RiderId));
                otherIsOwner = !isOwner;
            }
            else
            {
                noOwner = true;
            }

            // The role lookup above runs before this check, so it happens even when the VIN is not
            // in the garage.
            var garageMember = garageService.GarageMembers.OfType<Vehicle>().FirstOrDefault(v => v.Vin == notification.VIN);

            if (garageMember != null)
            {
                await garageService.SetSelectedGarageMember(garageMember);

                // Example: no owner opens the activation page; another rider as owner opens the
                // vehicle data location page; the signed-in rider as owner only closes the modal.
                if (noOwner)
                {
                    await navigationService.NavigateTo<RideCommandPlusActivationPageModel>();
                }
                else if (otherIsOwner)
                {
                    await navigationService.NavigateTo<VehicleDataLocationPageModel>();
                }
                else
                {
                    await navigationService.PopModal();
                }
            }
        }
    }
}
