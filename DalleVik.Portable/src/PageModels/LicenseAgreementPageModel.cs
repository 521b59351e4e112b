/*
 * Page model for a license agreement screen built on a biometrics-required base page model. While
 * the page is visible, it tracks connectivity by subscribing in OnAppearing and unsubscribing in
 * OnDisappearing. It hides the tab bar in OnAppearing and shows it again in OnDisappearing. A
 * navigation parameter, "IsPresentedModally", sets IsModal, and the back command uses IsModal to
 * decide whether to pop a modal. Link commands open the saved EULA or web views, and Continue
 * moves on to activation. Cancel returns to the claim-owner page or falls back to home. Both
 * Continue and Cancel tag an analytics event first, and they log and ignore any failure to send
 * it.
 */
using System;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable.PageModels
{
	public class LicenseAgreementPageModel : BiometricsRequiredPageModelBase, IEnableLogger
    {
        private readonly INavigationService navigationService;
        private readonly IRolesService rolesService;
        private readonly IGarageService garageService;
        private readonly INetworkConnectivityService networkConnectivityService;
        private readonly IEulaService eulaService;
        private readonly IFeatureService featureService;
        private readonly IEventHub eventHub;

        /// <summary>
        /// Set only from the navigation parameter. While it stays false, the back command does
        /// nothing.
        /// </summary>
        private bool isModal;
        public bool IsModal
        {
            get => isModal;
            set => SetProperty(ref isModal, value);
        }

        /// <summary>
        /// Starts true, so the page shows as connected until OnAppearing reads the real state.
        /// </summary>
        private bool hasConnectivity = true;

        /// <summary>
        /// Each getter wraps its handler in a new CommandEx on every read.
        /// </summary>
        public CommandEx ShowPrivacyPolicyCommand => new CommandEx(OnShowPrivacyPolicyAsync);
        public CommandEx ShowParentGuardianPrivacyNoticeCommand => new CommandEx(OnShowParentGuardianPrivacyNoticeAsync);
        public CommandEx ShowTermsAndConditionsCommand => new CommandEx(OnShowTermsAndContionsAsync);
        public CommandEx ShowRideCommandWebsiteCommand => new CommandEx(OnShowRideCommandWebsiteAsync);
        public CommandEx ContinueCommand => new CommandEx(OnContinueAsync);
        public CommandEx CancelCommand => new CommandEx(OnCancelAsync);
        public CommandEx BackButtonCommand => new CommandEx(OnBackAsync);

        public bool HasConnectivity
        {
            get => hasConnectivity;
            set => SetProperty(ref hasConnectivity, value);
        }

        public bool IsBike => AppConfig.AppSku == AppSku.IND;

        /// <summary>
        /// Static, and uses the same rule as in the popup: the lowercased Bike string for IND,
        /// otherwise the lowercase vehicle string. Both body texts below are formatted with it.
        /// </summary>
        public static string VehicleType => AppConfig.AppSku == AppSku.IND ? StringResources.Bike.ToLower() : StringResources.VehicleLowercase;
        public string LicenseAgreementBodyText4 => string.Format(StringResources.LicenseAgreementBodyText4, VehicleType);
        public string LicenseAgreementBodyText6 => string.Format(StringResources.LicenseAgreementBodyText6, VehicleType);

        public LicenseAgreementPageModel(
            INetworkConnectivityService networkConnectivityService,
            IEulaService eulaService,
            IRolesService rolesService,
            IGarageService garageService,
            INavigationService navigationService,
            IFingerprint fingerprint,
            IAuthenticationService authenticationService,
            IFeatureService featureService,
            IEventHub eventHub)
            : base(fingerprint, authenticationService)
        {
            this.networkConnectivityService = networkConnectivityService;
            this.eulaService = eulaService;
            this.rolesService = rolesService;
            this.garageService = garageService;
            this.navigationService = navigationService;
            this.featureService = featureService;
            this.eventHub = eventHub;
        }

        public override Task OnAppearing()
        {
            // The current state is read before subscribing, so HasConnectivity is correct even if
            // no change event ever fires.
            HasConnectivity = networkConnectivityService.CanMakeNetworkCall();
            // This is paired with the removal in OnDisappearing. Without that removal, the handler
            // would outlive the page and each appearance would add another handler.
            networkConnectivityService.InternetAccessChanged += InternetAccessChangedHandler;

            eventHub.Publish(new TabBarMessage(TabBarMessageType.HideTabBar));

            return base.OnAppearing();
        }

        public override Task OnDisappearing()
        {
            networkConnectivityService.InternetAccessChanged -= InternetAccessChangedHandler;

            eventHub.Publish(new TabBarMessage(TabBarMessageType.ShowTabBar));

            return base.OnDisappearing();
        }

        /// <summary>
        /// The base handling runs first, then the page reads its own parameter.
        /// </summary>
        protected override async Task SetNavigationParametersAsync(INavigationParameters parameters)
        {
            await base.SetNavigationParametersAsync(parameters);
            
            // If the key is absent, IsModal keeps its current value.
            if (parameters.TryGetValue<bool>("IsPresentedModally", out var isModal))
                IsModal = isModal;
        }

        private void InternetAccessChangedHandler(object sender, InternetAccess e)
        {
            HasConnectivity = e.CanMakeNetworkCall();
        }

        private async Task OnBackAsync()
        {
            // When the page was not presented modally, the back command has no effect.
            if (IsModal)
                await navigationService.PopModal();
        }

        private async Task OnShowTermsAndContionsAsync()
        {
            // If no EULA has been saved, the command returns without navigating.
            var eula = await eulaService.GetLastSavedEula();
            if (eula == null)
            {
                return;
            }
            // The target page receives the saved EULA followed by false in an object array.
            var eulaArgs = new object[]
                        {
                    eula,
                    false
                        };

            await navigationService.NavigateTo<EulaWebViewPageModel>(eulaArgs);
        }

        private async Task OnShowPrivacyPolicyAsync()
        {
            var webViewArgs = new WebViewArguments
            {
                Title = StringResources.PrivacyPolicyTitle.SkuCasing(),
                Url = AppConfig.PrivacyPolicyUrl
            };

            // A navigation failure is caught and shown as a generic alert with the exception
            // passed along, and the user stays on this page.
            try
            {
                await navigationService.NavigateTo<WebViewPageModel>(webViewArgs);
            }
            catch (Exception err)
            {
                await DisplayAlert(StringResources.GenericErrorTitle, StringResources.GenericNavigationError, "Ok", null, err);
            }
        }

        private async Task OnShowParentGuardianPrivacyNoticeAsync()
        {
            var webViewArgs = new WebViewArguments
            {
                Title = StringResources.LicenseAgreementParentGuardianPrivacyNoticeTitle,
                Url = AppConfig.ParentGuardianPrivacyNoticeUrl
            };

            try
            {
                await navigationService.NavigateTo<WebViewPageModel>(webViewArgs);
            }
            catch (Exception err)
            {
                await DisplayAlert(StringResources.GenericErrorTitle, StringResources.GenericNavigationError, "Ok", null, err);
            }
        }

        private async Task OnShowRideCommandWebsiteAsync()
        {
            var webViewArgs = new WebViewArguments
            {
                Title = StringResources.RideCommandTitle.SkuCasing(),
                Url = AppConfig.RideCommandUrl
            };

            try
            {
                await navigationService.NavigateTo<WebViewPageModel>(webViewArgs);
            }
            catch (Exception err)
            {
                await DisplayAlert(StringResources.GenericErrorTitle, StringResources.GenericNavigationError, "Ok", null, err);
            }
        }

        private async Task OnCancelAsync()
        {
            // A failure to send analytics is logged at Info level and ignored, so the navigation
            // below still runs.
            try
            {
                App.Localytics.TagEvent(AnalyticsEventTags.RideCommandPlus.LicenseAgreementCancelTapped);
            }
            catch (Exception err)
            {
                this.Log().Info(err, $"Error sending localytics: {err}");
            }

            var selectedVehicle = garageService.SelectedGarageMember as Vehicle;
            // With no selected member, or one that is not a Vehicle, the modal is popped and
            // nothing else happens.
            if (selectedVehicle == null)
            {
                await navigationService.PopModal();
                return;
            }

            // Because && evaluates left to right, the policy lookup always runs, and the feature
            // flag is checked only when an owner exists. When both are true, the navigation result
            // is not inspected.
            if (await DoesVehicleHaveAnOwnerAsync(selectedVehicle.Vin) && featureService.IsRiderAccessEnabled())
            {
                await navigationService.GoBackTo<RideCommandPlusActivationClaimOwnerPageModel>();
                return;
            }

            // On this path the result is checked. Only a PageNotFoundNavException leads to the
            // fallback to HomePageModel, and other failures are left as they are.
            var result = await navigationService.GoBackTo<RideCommandPlusActivationClaimOwnerPageModel>();

            if (!result.Success && result.Exception is PageNotFoundNavException)
            {
                await navigationService.GoBackTo<HomePageModel>();
            }
        }

        /// <summary>
        /// Throws ArgumentNullException for a null or empty VIN. OnCancelAsync does not catch it,
        /// so it escapes from the cancel command.
        /// </summary>
        private async Task<bool> DoesVehicleHaveAnOwnerAsync(string vin)
        {
            if (string.IsNullOrEmpty(vin))
                throw new ArgumentNullException(nameof(vin));

            var vehiclePolicy = await rolesService.GetVehiclePolicy(vin);

            // The null-conditional chain turns a null policy, a null OwnerGrant, or a null or
            // empty RiderId into false. For example, an OwnerGrant with RiderId "" gives false.
            var doesVehicleHaveOwner = !string.IsNullOrEmpty(vehiclePolicy?.OwnerGrant?.RiderId);

            return doesVehicleHaveOwner;
        }

        private async Task OnContinueAsync()
        {
            try
            {
                App.Localytics.TagEvent(AnalyticsEventTags.RideCommandPlus.LicenseAgreementContinueTapped);
            }
            catch (Exception err)
            {
                this.Log().Info(err, $"Error sending localytics: {err}");
            }

            // Navigates to activation without arguments.
            var result = await navigationService.NavigateTo<ActivateRideCommandPlusPageModel>();
            if (!result.Success)
            {
                // Only the navigation exception is passed, with null for the first two arguments,
                // and the returned task goes through SwallowException before it is awaited.
                await HandleNavigationError(null, null, result.Exception).SwallowException();
            }
        }
    }
}
