/*
 * Runs a re-authentication screen that the user must pass before the app moves on to a target
 * page. OnNavigatingTo reads the navigation parameters and sets up the content to show, the page
 * title, the target page and how to reach it, and the biometric button's label and availability.
 * ReauthCommand runs the password prompt and BiometricCommand runs the biometric prompt. On
 * success, each navigates to the stored target, either modally or as a normal push. The commands
 * rely on the navigation fields that OnNavigatingTo fills, so it must run first. Ignition security
 * shows only when both an app-wide feature flag and a per-model flag from IFCSService are set.
 */
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Reauth;
using Acr.UserDialogs;
using Plugin.Fingerprint.Abstractions;
using Splat;
using DalleVik.Portable.PageModels.Cms;
using DalleVik.Portable.Services;
using System;
using System.Composition;
using System.Threading.Tasks;

namespace DalleVik.Portable.PageModels
{
    [ExportPage(PageKeys.REAUTH)]
    public class ReauthPageModel : PageModelBase
    {
        /// <summary>
        /// Builds a new HTML content view model each time a CmsHtml page is opened.
        /// </summary>
        private readonly Func<IHtmlCmsContentViewModel> htmlContentFactory;
        private readonly IAuthenticationService authService;
        private readonly INavigationService navService;
        private readonly IFingerprint biometricsService;
        private readonly IFeatureService featureService;
        private readonly IUserDialogs userDialogs;
        private readonly IFCSService fcsService;
        /// <summary>
        /// The target page and its parameters. OnNavigatingTo reads them, and both commands use
        /// them after a successful prompt. They stay null until OnNavigatingTo runs.
        /// </summary>
        private Type navigationType;
        private object navigationTypeParameters;

        private bool isModal;
        private string title;
        private bool biometricsVisible;
        private bool isIgnitionSecurityEnabled;
        private bool isFcsEnabledIgnitionSecurity;
        /// <summary>
        /// Both come from optional parameters. isNavigationModal picks NavigateToModal over
        /// NavigateTo. isNavigationRequired is passed on only to NavigateToModal.
        /// </summary>
        private bool isNavigationModal;
        private bool isNavigationRequired;
        private string vehicleModelId;
        private ReauthContentTypes contentType;
        private string biometricsText;
        private object contentTypeContext;

        /// <summary>
        /// Like every settable property here, this raises PropertyChanged only when the value
        /// actually changes.
        /// </summary>
        public ReauthContentTypes ContentType
        {
            get => contentType;
            set
            {
                if (contentType == value)
                    return;

                contentType = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Holds the data that matches ContentType: a ReauthCustomControlTypes value, a ready HTML
        /// view model, or a view model loaded by CMS id.
        /// </summary>
        public object ContentTypeContext
        {
            get => contentTypeContext;
            set
            {
                if (Equals(contentTypeContext, value))
                    return;

                contentTypeContext = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Set from IsPresentedModally. It decides whether the back command pops a modal or goes
        /// back normally.
        /// </summary>
        public bool IsModal
        {
            get => isModal;
            set
            {
                if (isModal == value)
                    return;

                isModal = value;
                RaisePropertyChanged();
            }
        }

        public string VehicleModelId
        {
            get { return vehicleModelId; }
            set
            {
                if (string.Equals(vehicleModelId, value))
                    return;

                vehicleModelId = value;
                RaisePropertyChanged();
            }
        }

        public bool BiometricsVisible
        {
            get { return biometricsVisible; }
            set
            {
                if (biometricsVisible == value)
                    return;

                biometricsVisible = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Starts from the app-wide feature flag in the constructor. OnNavigatingTo later ANDs it
        /// with the per-model flag. The setter is protected, so a bound view cannot change it.
        /// </summary>
        public bool IsIgnitionSecurityEnabled
        {
            get { return isIgnitionSecurityEnabled; }
            protected set
            {
                if (isIgnitionSecurityEnabled == value)
                    return;

                isIgnitionSecurityEnabled = value;
                RaisePropertyChanged();
            }
        }

        public bool IsFcsEnabledIgnitionSecurity
        {
            get { return isFcsEnabledIgnitionSecurity; }
            set
            {
                if (isFcsEnabledIgnitionSecurity == value)
                    return;

                isFcsEnabledIgnitionSecurity = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Read from featureService on every access, and it raises no change notification.
        /// </summary>
        public bool IsRiderAccessEnabled => featureService.IsRiderAccessEnabled();

        public string BiometricsText
        {
            get => biometricsText;
            set
            {
                if (string.Equals(biometricsText, value))
                    return;

                biometricsText = value;
                RaisePropertyChanged();
            }
        }

        public CommandEx ReauthCommand { get; }

        public CommandEx BiometricCommand { get; }

        public CommandEx BackButtonCommand { get; }

        /// <summary>
        /// A lowercase noun for the vehicle: the Bike resource for the IND sku, otherwise the
        /// generic vehicle word. The owner-controls strings below fill their resource formats with
        /// it.
        /// </summary>
        public string VehicleType => (AppConfig.AppSku == AppSku.IND) ? StringResources.Bike.ToLower() : StringResources.VehicleLowercase;

        public string ReauthOwnerControlsHeader => string.Format(StringResources.ReauthOwnerControlsHeader, VehicleType);
        public string ReauthOwnerControlsPrivacyHeader => string.Format(StringResources.ReauthOwnerControlsPrivacyHeader, VehicleType);
        public string ReauthOwnerControlsPrivacyText => string.Format(StringResources.ReauthOwnerControlsPrivacyText, VehicleType);
        public string ReauthOwnerControlsRiderAccessHeader => string.Format(StringResources.ReauthOwnerControlsRiderAccessHeader, VehicleType);
        public string ReauthOwnerControlsRiderAccessText => string.Format(StringResources.ReauthOwnerControlsPrivacyText, VehicleType);
        public string ReauthOwnerControlsIgnitionSecurityHeader => string.Format(StringResources.ReauthOwnerControlsIgnitionSecurityHeader, VehicleType);
        public string ReauthOwnerControlsIgnitionSecurityText => string.Format(StringResources.ReauthOwnerControlsIgnitionSecurityText, VehicleType);
        public string ReauthOwnerControlsOwnershipHeader => string.Format(StringResources.ReauthOwnerControlsOwnershipHeader, VehicleType);
        public string ReauthOwnerControlsOwnershipText => string.Format(StringResources.ReauthOwnerControlsOwnershipText, VehicleType);

        public ReauthPageModel(Func<IHtmlCmsContentViewModel> htmlCmsContentFactory, IAuthenticationService authService, INavigationService navService, IFingerprint biometricsService, IFeatureService featureService, IUserDialogs userDialogs, IFCSService fcsService)
        {
            htmlContentFactory = htmlCmsContentFactory;
            this.authService = authService;
            this.navService = navService;
            this.biometricsService = biometricsService;
            this.featureService = featureService;
            this.userDialogs = userDialogs;
            this.fcsService = fcsService;

            ReauthCommand = new CommandEx(ReauthAsync);
            BiometricCommand = new CommandEx(BiometricAuthAsync);
            BackButtonCommand = new CommandEx(OnBackAsync);

            // This is only the starting value; OnNavigatingTo narrows it for the given vehicle
            // model.
            IsIgnitionSecurityEnabled = featureService.IsIgnitionSecurityEnabled();
        }

        public string Title
        {
            get => title;
            set
            {
                if (string.Equals(title, value))
                    return;

                title = value;
                RaisePropertyChanged();
            }
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            // This spinner is hidden either in the CmsHtml failure path or in the finally block
            // after the biometric type lookup.
            userDialogs.ShowLoading(StringResources.LoadingWithDots);

            // The parameter must be INavigationParameters. Anything else, including null, stops
            // navigation with MissingNavParamException.
            if (!(parameter is INavigationParameters navigationParameters))
                throw new MissingNavParamException(nameof(ReauthPageModel) + ": Expected " + nameof(INavigationParameters) + " navigation parameters");

            // With no ReauthContentType entry, the content type falls back to CustomControl.
            if (!navigationParameters.TryGetValue("ReauthContentType", out ReauthContentTypes? reauthContentType) && !reauthContentType.HasValue)
                reauthContentType = ReauthContentTypes.CustomControl;

            object reauthContentContext;
            // The default label shares the CustomControl branch, so any content type not listed
            // below is handled as a custom control.
            switch (reauthContentType)
            {
                case ReauthContentTypes.CustomControl:
                default:
                    // A custom control with no context parameter defaults to ConfirmAccount, and
                    // the enum value itself becomes the context.
                    if (!navigationParameters.TryGetValue("ReauthContentTypeContext", out ReauthCustomControlTypes? customControlType) && !customControlType.HasValue)
                        customControlType = ReauthCustomControlTypes.ConfirmAccount;

                    reauthContentContext = customControlType.Value;
                    break;
                case ReauthContentTypes.StaticHtml:
                    // StaticHtml needs a ready-made HTML view model as its context, while CmsHtml
                    // below needs a CMS id string instead.
                    if (!navigationParameters.TryGetValue("ReauthContentTypeContext", out IHtmlCmsContentViewModel htmlContent))
                        throw new MissingNavParamException(nameof(ReauthPageModel) + ": Expected ReauthContentTypeContext navigation parameter to contain an instance of type " + nameof(IHtmlCmsContentViewModel));

                    reauthContentContext = htmlContent;
                    break;
                case ReauthContentTypes.CmsHtml:
                    if (!navigationParameters.TryGetValue("ReauthContentTypeContext", out string cmsId))
                        throw new MissingNavParamException(nameof(ReauthPageModel) + ": Expected ReauthContentTypeContext navigation parameters to contains a string for having cms id.");

                    // A new view model from the factory is loaded by CMS id. If loading throws,
                    // the spinner is hidden before the rethrow so it is not left on screen.
                    var cmsHtml = htmlContentFactory();
                    try
                    {
                        await cmsHtml.LoadByCmsIdAsync(cmsId);
                    }
                    catch
                    {
                        userDialogs.HideLoading();
                        throw;
                    }
                    reauthContentContext = cmsHtml;
                    break;
            }

            // PageTitle and NavigationType are required. VehicleModelId, NavigationTypeParameters,
            // IsNavigationModal, IsNavigationRequired and IsPresentedModally are optional.
            if (!navigationParameters.TryGetValue("PageTitle", out string pageTitle))
                throw new MissingNavParamException(nameof(ReauthPageModel) + ": Expected PageTitle navigation parameters");

            if (!navigationParameters.TryGetValue("NavigationType", out navigationType))
                throw new MissingNavParamException(nameof(ReauthPageModel) + ": Expected NavigationType navigation parameters");

            if (navigationParameters.TryGetValue("VehicleModelId", out string reauthVehicleModelId))
                VehicleModelId = reauthVehicleModelId;

            // The return values are ignored, so these fields take whatever the lookup outputs,
            // whether or not the key is present.
            navigationParameters.TryGetValue("NavigationTypeParameters", out navigationTypeParameters);
            navigationParameters.TryGetValue("IsNavigationModal", out isNavigationModal);
            navigationParameters.TryGetValue("IsNavigationRequired", out isNavigationRequired);

            if (navigationParameters.TryGetValue("IsPresentedModally", out bool modal))
                IsModal = modal;

            // Picks the biometric label: Face gives the Face ID text, Fingerprint gives the Touch
            // ID text, and any other type or a failed lookup keeps the default. The spinner is
            // dismissed here in every case.
            var bioText = StringResources.BiometricsDefault;
            try
            {
                var authenticationType = await biometricsService.GetAuthenticationTypeAsync();
                if (authenticationType == AuthenticationType.Face)
                    bioText = StringResources.BiometricsFaceID;

                if (authenticationType == AuthenticationType.Fingerprint)
                    bioText = StringResources.BiometricsTouchID;
            }
            catch (Exception ex)
            {
                this.Log().Warn($"[RC-19889] biometricsService.GetAuthenticationTypeAsync() issue.{ex}");
            }
            finally
            {
                userDialogs.HideLoading();
            }

            try
            {
                // Becomes false without calling the service when no model id was passed. A service
                // failure also gives false.
                IsFcsEnabledIgnitionSecurity = !string.IsNullOrEmpty(VehicleModelId) && await fcsService.IsFeatureEnabledForModelId(VehicleModelId, "IgnitionSecurity");
            }
            catch (Exception ex)
            {
                IsFcsEnabledIgnitionSecurity = false;
                this.Log().Warn($"IsIgnitionScurityAvailable() issue.{ex}");
            }

            // Ignition security shows only when both the app-wide flag and this model's flag are
            // set. Nothing in this class sets it back to true once it has been cleared.
            IsIgnitionSecurityEnabled &= IsFcsEnabledIgnitionSecurity;

            Title = pageTitle;
            ContentType = reauthContentType.GetValueOrDefault();
            ContentTypeContext = reauthContentContext;

            BiometricsVisible = await biometricsService.IsAvailableAsync();
            // For example, the button text, a space, then the Face ID label.
            BiometricsText = StringResources.ReauthBiometricButtonText + " " + bioText;
            await base.OnNavigatingTo(parameter);
        }

        /// <summary>
        /// Refreshes VehicleModelId when the user returns to this page. The lookup result is
        /// ignored, so the property takes the out value even when the key is missing. The
        /// ignition-security flags are not recomputed here.
        /// </summary>
        public override async Task OnNavigatingBackTo(object parameter)
        {
            if (parameter is INavigationParameters navigationParameters)
            {
                navigationParameters.TryGetValue("VehicleModelId", out string reauthVehicleModelId);
                VehicleModelId = reauthVehicleModelId;
            }

            await base.OnNavigatingBackTo(parameter);
        }

        /// <summary>
        /// When biometrics are available, this starts the biometric prompt without awaiting it, so
        /// page loading carries on while the prompt is open.
        /// </summary>
        public override Task OnLoading(object parameter = null)
        {
            userDialogs.ShowLoading(StringResources.LoadingWithDots);

            if (BiometricsVisible)
            {
                BiometricAuthFireAndForget();
            }

            userDialogs.HideLoading();
            return base.OnLoading(parameter);
        }

        /// <summary>
        /// Shows the password re-auth UI. On success, a modal target first closes the current popup
        /// and then opens modally, while a non-modal target is pushed directly. A false result
        /// leaves the user on this page.
        /// </summary>
        protected async Task ReauthAsync()
        {
            userDialogs.ShowLoading(StringResources.LoadingWithDots);

            try
            {
                var prismPasswordPageReauthModel = await authService.DisplayReauthUi();

                if (prismPasswordPageReauthModel)
                {
                    if (isNavigationModal)
                    {
                        await navService.PopPopupAsync();
                        await navService.NavigateToModal(navigationType, navigationTypeParameters, isNavigationRequired);
                    }
                    else
                        await navService.NavigateTo(navigationType, navigationTypeParameters);
                }
            }
            catch (Exception ex)
            {
                // An exception whose message contains UserCancel is treated as the user dismissing
                // the prompt, and it is neither logged nor shown. Any other error is logged and
                // shown in an alert.
                if (!ex.Message.Contains("UserCancel"))
                {
                    this.Log().Warn(nameof(ReauthPageModel) + " " + nameof(ReauthAsync), ex);
                    await DisplayAlert(StringResources.AlertTitleError, ex.Message, StringResources.OkButtonText);
                }
            }
            finally
            {
                userDialogs.HideLoading();
            }
        }

        /// <summary>
        /// Follows the same flow as ReauthAsync but uses the biometric UI. It differs in two ways:
        /// the popup is popped before both kinds of navigation, and every exception, cancel
        /// included, is alerted and logged.
        /// </summary>
        protected async Task BiometricAuthAsync()
        {
            userDialogs.ShowLoading(StringResources.LoadingWithDots);

            try
            {
                var prismPasswordPageReauthModel = await authService.DisplayBiometricUi();

                if (prismPasswordPageReauthModel)
                {
                    await navService.PopPopupAsync();
                    if (isNavigationModal)
                        await navService.NavigateToModal(navigationType, navigationTypeParameters, isNavigationRequired);
                    else
                        await navService.NavigateTo(navigationType, navigationTypeParameters);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(StringResources.AlertTitleError, ex.Message, StringResources.OkButtonText);
                this.Log().Warn($"[RC-19889] BiometricsAuthAsync() issue.{ex}");
            }
            finally
            {
                userDialogs.HideLoading();
            }
        }

        /// <summary>
        /// Goes back according to how this page was presented: pops the modal stack when IsModal is
        /// set, otherwise does a normal back navigation.
        /// </summary>
        private async Task OnBackAsync()
        {
            if (IsModal)
                await navService.PopModal();
            else
                await navService.GoBack(null, false);
        }

        /// <summary>
        /// Being async void lets OnLoading start the prompt without awaiting it. Because no caller
        /// observes the task, it is passed through SwallowException.
        /// </summary>
        private async void BiometricAuthFireAndForget()
        {
            await BiometricAuthAsync().SwallowException();
        }
    }
}
