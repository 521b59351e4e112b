using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// RideCommand+ Response PageModel Base
    /// </summary>
    public abstract class ActivationPopupPageModelBase : RGPopupPageModelBase, IEnableLogger
    {
        /// <summary>
        /// The <see cref="IFeatureService"/>
        /// </summary>
        private readonly IFeatureService featureService;

        /// <summary>
        /// Gets the command that handles the page's back button.
        /// </summary>
        public ICommand BackCommand => backCommand ?? (backCommand = new CommandEx(NavigateBackAsync, null, "BackCommand"));
        private ICommand backCommand;
        private bool isBusy;
        private string selectedVin;
        private bool hasOwner;

        /// <summary>
        /// Gets the user dialogs.
        /// </summary>
        /// <value>The user dialogs.</value>
        protected IUserDialogs UserDialogs { get; }

        /// <summary>
        /// Gets the <see cref="DalleVik.Portable.Services.IRolesService"/>.
        /// </summary>
        /// <value>The <see cref="DalleVik.Portable.Services.IRolesService"/>.</value>
        protected IRolesService RolesService { get; }

        /// <summary>
        /// Gets the VIN of the selected vehicle
        /// </summary>
        protected string SelectedVin
        {
            // SelectedVin and HasOwner are set only from OnNavigatingTo, so they describe the
            // vehicle this popup was opened for.
            get => selectedVin;
            private set
            {
                if (string.Equals(selectedVin, value, StringComparison.Ordinal))
                    return;

                selectedVin = value;
                RaisePropertyChanged(nameof(SelectedVin));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ActivationPopupPageModelBase"/> has an owner.
        /// </summary>
        protected bool HasOwner
        {
            get => hasOwner;
            private set
            {
                if (hasOwner == value)
                    return;

                hasOwner = value;
                RaisePropertyChanged(nameof(HasOwner));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivationPopupPageModelBase"/> class.
        /// </summary>
        /// <param name="userDialogs">The user dialogs.</param>
        /// <param name="rolesService">The <see cref="IRolesService"/>.</param>
        /// <param name="navigationService">Main navigation service.</param>
        /// <param name="featureService">The <see cref="IFeatureService"/>.</param>
        public ActivationPopupPageModelBase(IUserDialogs userDialogs, IRolesService rolesService, INavigationService navigationService, IFeatureService featureService) : base(navigationService)
        {
            // Unlike the other dependencies, featureService is not null-checked here, and it is
            // only used in NavigateBackAsync.
            this.featureService = featureService;
            UserDialogs = userDialogs ?? throw new ArgumentNullException(nameof(userDialogs));
            RolesService = rolesService ?? throw new ArgumentNullException(nameof(rolesService));
        }

        /// <inheritdoc />
        public override async Task OnNavigatingTo(object parameter)
        {
            // This popup cannot work without a vehicle, so a missing or non-INavigationParameters
            // parameter fails fast with MissingNavParamException.
            var navParameters = parameter as INavigationParameters;
            if (navParameters == null)
                throw new MissingNavParamException(GetType().Name + ": Expected " + nameof(INavigationParameters) + " navigation parameters");

            if (!navParameters.TryGetValue("VehicleVin", out string vin) || string.IsNullOrEmpty(vin))
                throw new MissingNavParamException(GetType().Name + ": Expected VehicleVin navigation parameter");

            // "HasOwner" is optional. When the caller omits it, ownership is looked up through
            // RolesService, which costs a network or service call.
            if (!navParameters.TryGetValue("HasOwner", out bool vehicleHasOwner))
                vehicleHasOwner = await DoesVehicleHaveAnOwnerAsync(vin);

            // Both properties are assigned only after the lookup completes. If
            // DoesVehicleHaveAnOwnerAsync throws, they keep their previous values.
            SelectedVin = vin;
            HasOwner = vehicleHasOwner;
        }

        /// <summary>
        /// Closes the popup and the modal under it, then tries to land on the closest activation
        /// page still in the stack.
        /// </summary>
        protected override async Task NavigateBackAsync(object arg)
        {

            App.Localytics.TagEvent(AnalyticsEventTags.RideCommandPlus.POPCompleted);

            // This flag is separate from the base class's private flag, so the call to
            // base.NavigateBackAsync below is not blocked by it.
            if (isBusy)
                return;

            try
            {
                isBusy = true;

                // Order matters: the popup is popped first (base), then the modal, and only then
                // the stack is searched for a target page.
                await base.NavigateBackAsync(arg);

                await NavigationService.PopModal();

                INavigationResult navResult;

                if (HasOwner && this.featureService.IsRiderAccessEnabled())
                    navResult = await NavigationService.GoBackTo<RideCommandPlusActivationClaimOwnerPageModel>();
                else
                {
                    navResult = await NavigationService.GoBackTo<RideCommandPlusActivationClaimOwnerPageModel>(); //Back to "Claim Ownership" page
                    // Fallback chain: "Claim Ownership" page, then the activation page, then the
                    // root. Each step runs only when the previous target was not found, not on
                    // other failures.
                    if(navResult.Success == false && navResult.Exception is PageNotFoundNavException)
                    {
                        navResult = await NavigationService.GoBackTo<RideCommandPlusActivationPageModel>(); //Back to "How does RCP feel"
                        if (navResult.Success == false && navResult.Exception is PageNotFoundNavException)
                        {
                            //If not found, go back to the root page
                            await NavigationService.PopToRootAsync();
                            navResult = null;
                        }
                    }

                }

                // A failed result that is not PageNotFoundNavException shows the generic error
                // dialog.
                if (navResult != null && !navResult.Success)
                {
                    await HandleFailedNavigationAsync(exception: navResult.Exception);
                    return;
                }
            }
            finally
            {
                // Reset in finally so a thrown navigation exception does not leave the back button
                // permanently ignored.
                isBusy = false;
            }
        }

        /// <summary>
        /// Checks if the specified vin has an owner.
        /// </summary>
        /// <returns>A <see cref="Task{Boolean}"/> where the result is whether the <see cref="Vehicle"/> has an Owner.</returns>
        /// <param name="vin">The vin for the <see cref="Vehicle"/>..</param>
        protected async Task<bool> DoesVehicleHaveAnOwnerAsync(string vin)
        {
            // A null or empty vin throws ArgumentNullException in both cases.
            if (string.IsNullOrEmpty(vin))
                throw new ArgumentNullException(nameof(vin));

            var rolePolicy = await RolesService.GetVehiclePolicy(vin);
            // A vehicle counts as owned only when the owner grant carries a non-empty RiderId. A
            // null policy or null grant means no owner.
            if (string.IsNullOrEmpty(rolePolicy?.OwnerGrant?.RiderId))
                return false;

            return true;
        }

        /// <summary>
        /// Handles a failed navigation attempt.
        /// </summary>
        protected async Task HandleFailedNavigationAsync(string title = null, string message = null, Exception exception = null)
        {
            // Never throws. Dialog or logging failures are caught and logged, so callers can await
            // this from error paths safely.
            try
            {
                if (string.IsNullOrEmpty(title))
                    title = StringResources.GenericErrorTitle;

                if (string.IsNullOrEmpty(message))
                    message = StringResources.GenericNavigationError;

                if (exception != null)
                {
                    // Outside Prod the current navigation stack is added to the log to help trace
                    // where navigation failed.
                    if (AppConfig.Environment != AppEnvironment.Prod)
                    {
                        var stack = NavigationService.GetCurrentNavigationStack();
                        this.Log().Error(exception, "[PoP] [" + GetType().Name + "] Handling Failed Navigation Errored: " + string.Join(", ", stack));
                    }
                    else
                    {
                        this.Log().Error(exception, "[PoP] [" + GetType().Name + "] Handling Failed Navigation Errored");
                    }
                }

                await UserDialogs.AlertAsync(message, title, StringResources.OkString);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "[PoP] [" + GetType().Name + "] Handling Failed Navigation Errored: Dialog Failed");
            }
        }
    }
}
