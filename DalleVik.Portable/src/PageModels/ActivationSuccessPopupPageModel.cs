/*
 * Shows the success popup after a vehicle claim, choosing its message from whether the vehicle has
 * an owner and, when dismissed, leading on to the activation success page. OnNavigatingTo lets the
 * base validate VehicleVin and resolve HasOwner before the text is picked. NavigateBackAsync
 * replaces the base flow entirely: it pops the popup, then navigates to
 * RideCommandPlusActivationSuccessPageModel, and reports a failure of either step through the
 * base's HandleFailedNavigationAsync alert.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// RideCommand+ Success PageModel
    /// </summary>
    public class ActivationSuccessPopupPageModel : ActivationPopupPageModelBase
    {
        /// <summary>
        /// Gets an <see cref="IEventHub"/> instance.
        /// </summary>
        private readonly IEventHub eventHub;

        /// <summary>
        /// Separate from the base class's private busy flag, so it guards only this override
        /// against a second back press while navigation is still being awaited.
        /// </summary>
        private bool isBusy;

        #region Binding Properties

        private string successMessage;

        /// <summary>
        /// Gets the success message.
        /// </summary>
        public string SuccessMessage
        {
            get => successMessage;
            set
            {
                if (string.Equals(successMessage, value, StringComparison.Ordinal))
                    return;

                successMessage = value;
                RaisePropertyChanged(nameof(SuccessMessage));
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivationSuccessPopupPageModel"/> class.
        /// </summary>
        /// <param name="eventHub">An <see cref="IEventHub"/> instance.</param>
        /// <param name="userDialogs">The user dialogs.</param>
        /// <param name="rolesService">The <see cref="IRolesService"/>.</param>
        /// <param name="navigationService">The <see cref="INavigationService"/>.</param>
        /// <param name="featureService">The <see cref="IFeatureService"/>.</param>
        public ActivationSuccessPopupPageModel(IEventHub eventHub, IUserDialogs userDialogs, IRolesService rolesService, INavigationService navigationService, IFeatureService featureService) : base(userDialogs, rolesService, navigationService, featureService)
        {
            this.eventHub = eventHub ?? throw new ArgumentNullException(nameof(eventHub));
        }

        /// <inheritdoc />
        public override async Task OnNavigatingTo(object parameter)
        {
            // Must run first, because the base throws on missing parameters and sets HasOwner,
            // which the branch below reads.
            await base.OnNavigatingTo(parameter);

            if (HasOwner)
                SuccessMessage = StringResources.VehicleWithOwnerClaimSuccessMessage;
            else
                SuccessMessage = StringResources.VehicleWithoutOwnerClaimSuccessMessage;
        }

        /// <summary>
        /// Does not call the base, so the base's analytics tag and its GoBackTo fallback chain are
        /// not run for this popup.
        /// </summary>
        protected override async Task NavigateBackAsync(object arg)
        {
            if (isBusy)
                return;

            try
            {
                isBusy = true;
                
                //Pops the success pop up and navigates to RCP  Activation Awesome page.

                var popResult = await NavigationService.PopPopupAsync();

                // If the popup could not be removed, stop here rather than opening the success
                // page on top of it.
                if (!popResult.Success)
                {
                    await HandleFailedNavigationAsync(exception: popResult.Exception);
                    return;
                }

                var navResult = await NavigationService.NavigateTo<RideCommandPlusActivationSuccessPageModel>();

                if (!navResult.Success)
                {
                    await HandleFailedNavigationAsync(exception: navResult.Exception);
                    return;
                }

            }
            catch (Exception e)
            {
                // Any exception from the navigation calls is logged and swallowed, and finally
                // still clears the busy flag so the button works again.
                this.Log().Error(e, "[PoP] [ActivationSuccessPopupPageModel]Handling Claim Success Failed");
                return;
            }
            finally
            {
                isBusy = false;
            }
        }
    }
}
