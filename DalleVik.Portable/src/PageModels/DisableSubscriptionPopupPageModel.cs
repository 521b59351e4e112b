/*
 * Confirmation popup for deactivating a subscription on the vehicle selected in the garage.
 * Confirm shows a loading indicator and asks the deactivate service to delete the owner for that
 * vehicle's VIN. If the result is not null, it updates the vehicle policy through the roles
 * service with false, closes the popup and returns to the garage home page. A null result or any
 * exception shows the same error alert, and the finally block hides the indicator in every case.
 * Cancel only closes the popup.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Models;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable.PageModels
{
	public class DisableSubscriptionPopupPageModel : RGPopupPageModelBase, IEnableLogger
    {
        private readonly IDeactivateRideCommandPlusService deactivateRideCommandPlusService;
        private readonly IGarageService garageService;
        private readonly IRolesService rolesService;
        private readonly IUserDialogs userDialogs;

        /// <summary>
        /// Each read of these properties builds a new CommandEx around the handler, so a binding
        /// that reads it twice gets two command instances.
        /// </summary>
        public CommandEx CancelCommand => new CommandEx(HandleCancelAsync);
        public CommandEx ConfirmCommand => new CommandEx(HandleConfirmAsync);

        /// <summary>
        /// The IND SKU inserts the lowercased Bike string, and every other SKU inserts the
        /// lowercase vehicle string. The body text below uses this noun.
        /// </summary>
        public string VehicleType => AppConfig.AppSku == AppSku.IND ? StringResources.Bike.ToLower() : StringResources.VehicleLowercase;

        /// <summary>
        /// VehicleType is the only argument given to the resource format string.
        /// </summary>
        public string RCPlusDeactivatePopupBody => string.Format(StringResources.RCPlusDeactivatePopupBody, VehicleType);

        public DisableSubscriptionPopupPageModel(
            INavigationService navService,
            IDeactivateRideCommandPlusService deactivateRideCommandPlusService,
            IGarageService garageService,
            IRolesService rolesService,
            IUserDialogs userDialogs)
            : base(navService)
        {
            this.deactivateRideCommandPlusService = deactivateRideCommandPlusService;
            this.garageService = garageService;
            this.rolesService = rolesService;
            this.userDialogs = userDialogs;
        }

        private async Task HandleCancelAsync()
        {
            await NavigationService.PopPopupAsync(false);
        }

        private async Task HandleConfirmAsync()
        {
            try
            {
                userDialogs.ShowLoading();
                // If the selected member is not a Vehicle, the cast gives null. The Vin access
                // below then throws, which lands in the catch block and shows the error alert.
                var selectedVehicle = garageService.SelectedGarageMember as Vehicle;

                var deleteOwnerResult = await deactivateRideCommandPlusService.DeleteOwnerAsync(selectedVehicle.Vin);

                // A null result counts as failure. The early return skips the policy update and
                // navigation, but the finally block still hides the loading indicator.
                if (deleteOwnerResult == null)
                {
                    await userDialogs.ShowAlertMessage(StringResources.RCPlusDeactivatePopupErrorMessage, null, StringResources.RCPlusDeactivatePopupErrorCancel);
                    return;
                }

                // The policy update is reached only after the owner deletion has returned a
                // result.
                await rolesService.UpdateVehiclePolicy(selectedVehicle.Vin, false);
                // The popup is closed before navigating back to the garage home page.
                await NavigationService.PopPopupAsync(true);
                await NavigationService.GoBackTo<GarageHomePageModel>();
            }
            catch (Exception err)
            {
                this.Log().Error(err, "Failed to delete owner grant");
                await userDialogs.ShowAlertMessage(StringResources.RCPlusDeactivatePopupErrorMessage, null, StringResources.RCPlusDeactivatePopupErrorCancel);
            }
            finally
            {
                userDialogs.HideLoading();
            }
        }
    }
}
