/*
 * Backs a vehicle privacy screen whose toggles mirror the selected vehicle's privacy settings.
 * Navigation must supply a rider id and a vehicle policy; the settings are then fetched, and the
 * telemetry and remote-location toggles are adjusted by pending values kept in preferences. A work
 * poll provider re-runs the same fetch while the page is shown: it is registered on appearing and
 * unregistered on disappearing. The `initializing` flag separates programmatic updates from user
 * edits, so only a user change to the owner-name toggle is saved. Opening a detail page sets a
 * flag that makes the next appearance reload the settings.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.WorkPoller;
using RoleService.Contracts;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class PrivacyPageModel : PageModelBase
    {
        /// <summary>
        /// Uses the lowercase generic vehicle word for every SKU except IND, which uses the
        /// lowercased bike string.
        /// </summary>
        public string VehicleType => AppConfig.AppSku != AppSku.IND ? StringResources.VehicleLowercase : StringResources.Bike.ToLower();
        public string VehicleDataServices
        {
            get
            {
                // Places VehicleType into the format resource, then title-cases the whole result
                // for the section heading.
                return string.Format(StringResources.VehicleDataServices, VehicleType).ToTitleCase();
            }
        }

        /// <summary>
        /// Passed to the poller provider below as its key.
        /// </summary>
        public const string PrivacyPagePollerKey = "PrivacyPagePollerKey";
        /// <summary>
        /// Preference keys holding disabled states that may not yet be reflected by the server;
        /// GetPendingStatus reads them.
        /// </summary>
        public const string PendingTelemetryDisabledKey = "PendingTelemetryDisabledKey";
        public const string PendingRemoteLocationDisabledKey = "PendingRemoteLocationDisabledKey";

        private readonly INavigationService navigationService;
        private readonly IUserDialogs userDialogs;
        private readonly IVehiclePrivacySettingsService vehiclePrivacySettingsService;
        private readonly IFeatureService featureService;
        private readonly IWorkPoller workPoller;
        private readonly IGarageService garageService;
        private readonly IXamarinEssentialsService xamarinEssentialsService;

        /// <summary>
        /// A new Command is built on every read, unlike BackButtonCommand, which is created once
        /// and cached.
        /// </summary>
        public ICommand NavigateToPrivacySettingsPageCommand => new Command<string>(async (serviceType) => await NavigateToPrivacySettingsPageAsync(serviceType));

        private CommandEx backButtonCommand;
        public CommandEx BackButtonCommand => backButtonCommand ?? (backButtonCommand = new CommandEx(OnBackAsync));

        private string riderId;
        private VehiclePolicyContract vehiclePolicy;
        /// <summary>
        /// While true, PropertyChangedHandler ignores changes, so values loaded from the server are
        /// not sent back to it.
        /// </summary>
        private bool initializing;
        /// <summary>
        /// Set after a successful navigation to the detail page; consumed by the next OnAppearing.
        /// </summary>
        private bool needsComeBackRefresh;
        private string vin;

        private bool _showOwnersNameOnOtherAccounts;
        public bool ShowOwnersNameOnOtherAccounts { get => _showOwnersNameOnOtherAccounts; set { if (_showOwnersNameOnOtherAccounts == value) { return; }; _showOwnersNameOnOtherAccounts = value; RaisePropertyChanged(nameof(ShowOwnersNameOnOtherAccounts)); } }

        private bool _isVehicleDataServicesOn;
        public bool IsVehicleDataServicesOn { get => _isVehicleDataServicesOn; set { if (_isVehicleDataServicesOn == value) { return; }; _isVehicleDataServicesOn = value; RaisePropertyChanged(nameof(IsVehicleDataServicesOn)); } }

        private bool _isRemoteLocationServicesOn;
        public bool IsRemoteLocationServicesOn { get => _isRemoteLocationServicesOn; set { if (_isRemoteLocationServicesOn == value) { return; }; _isRemoteLocationServicesOn = value; RaisePropertyChanged(nameof(IsRemoteLocationServicesOn)); } }

        private bool _locationServicesForNavigationOn;
        public bool LocationServicesForNavigationOn { get => _locationServicesForNavigationOn; set { if (_locationServicesForNavigationOn == value) { return; }; _locationServicesForNavigationOn = value; RaisePropertyChanged(nameof(LocationServicesForNavigationOn)); } }

        private bool _isLocationServicesForNavigationVisible;
        public bool IsLocationServicesForNavigationVisible { get => _isLocationServicesForNavigationVisible; set { if (_isLocationServicesForNavigationVisible == value) { return; }; _isLocationServicesForNavigationVisible = value; RaisePropertyChanged(nameof(IsLocationServicesForNavigationVisible)); } }

        private bool _isRemoteLocationServicesVisible;
        public bool IsRemoteLocationServicesVisible { get => _isRemoteLocationServicesVisible; set { if (_isRemoteLocationServicesVisible == value) { return; }; _isRemoteLocationServicesVisible = value; RaisePropertyChanged(nameof(IsRemoteLocationServicesVisible)); } }

        private bool _isVehicleDataServicesVisible;
        public bool IsVehicleDataServicesVisible { get => _isVehicleDataServicesVisible; set { if (_isVehicleDataServicesVisible == value) { return; }; _isVehicleDataServicesVisible = value; RaisePropertyChanged(nameof(IsVehicleDataServicesVisible)); } }
        public bool IsOwnersNameVisible => featureService.IsRiderAccessEnabled();

        private WorkPollProvider _privacyPagePollerProvider;
        public WorkPollProvider PrivacyPagePollerProvider { get => _privacyPagePollerProvider; protected set { if (Equals(_privacyPagePollerProvider, value)) { return; }; _privacyPagePollerProvider = value; RaisePropertyChanged(nameof(PrivacyPagePollerProvider)); } }

        public PrivacyPageModel(INavigationService navigationService,
                                      IUserDialogs userDialogs,
                                      IVehiclePrivacySettingsService vehiclePrivacySettingsService,
                                      IFeatureService featureService,
                                      IWorkPoller workPoller,
                                      IGarageService garageService,
                                      IXamarinEssentialsService xamarinEssentialsService)
        {
            this.navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
            this.userDialogs = userDialogs ?? throw new ArgumentNullException(nameof(userDialogs));
            this.vehiclePrivacySettingsService = vehiclePrivacySettingsService ?? throw new ArgumentNullException(nameof(vehiclePrivacySettingsService));
            this.featureService = featureService ?? throw new ArgumentNullException(nameof(featureService));
            this.workPoller = workPoller ?? throw new ArgumentNullException(nameof(workPoller));
            this.garageService = garageService ?? throw new ArgumentNullException(nameof(garageService));
            this.xamarinEssentialsService = xamarinEssentialsService ?? throw new ArgumentNullException(nameof(xamarinEssentialsService));

            // Every property change on this model passes through PropertyChangedHandler, which
            // acts only on user changes to ShowOwnersNameOnOtherAccounts.
            PropertyChanged += PropertyChangedHandler;

            // The provider calls GetPrivacySettings, and is limited to times when the app is
            // focused, the user is authenticated and the network is reachable.
            PrivacyPagePollerProvider = new WorkPollProvider(
                PrivacyPagePollerKey,
                GetPrivacySettings,
                PollerAppStateValue.AppFocused |
                PollerAppStateValue.UserAuthenticated |
                PollerAppStateValue.HasNetworkConnectivity);
        }

        ~PrivacyPageModel()
        {
            // Detaches the handler that the constructor attached.
            PropertyChanged -= PropertyChangedHandler;
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            // The parameter checks run before `initializing` is set, so a missing parameter throws
            // without touching any state.
            if (!(parameter is INavigationParameters navigationParameters))
            {
                throw new MissingNavParamException("OwnerControlsPageModel: Expected INavigationParameters navigation parameters");
            }

            if (!navigationParameters.TryGetValue("RiderId", out riderId))
            {
                throw new MissingNavParamException("OwnerControlsPageModel: Expected RiderId navigation parameter");
            }

            if (!navigationParameters.TryGetValue("VehiclePolicy", out vehiclePolicy))
            {
                throw new MissingNavParamException("OwnerControlsPageModel: Expected VehiclePolicyContract navigation parameter");
            }

            try
            {
                // Kept true for the whole load, so toggles set by GetPrivacySettings do not
                // trigger a save; the finally block resets it even if the load throws.
                initializing = true;

                await base.OnNavigatingTo(parameter);

                vin = vehiclePolicy.Vin;

                // Vehicle data and remote location are always shown here, and location for
                // navigation is always hidden.
                IsVehicleDataServicesVisible = true;
                IsRemoteLocationServicesVisible = true;
                IsLocationServicesForNavigationVisible = false;

                await GetPrivacySettings();
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to process navigation parameters.");
                throw;
            }
            finally
            {
                initializing = false;
            }
        }

        public override async Task OnAppearing()
        {

            // Runs on every appearance, before the refresh check, so polling resumes even when no
            // reload is needed.
            UpdatePrivacySettingsPolling();

            if (!needsComeBackRefresh)
            {
                return;
            }

            // The reload runs only after returning from the detail page. The flag is cleared in
            // finally, so a failed fetch is not retried on the next appearance, and its exception
            // propagates.
            userDialogs.ShowLoading();
            try
            {
                await GetPrivacySettings();
            }
            finally
            {
                userDialogs.HideLoading();
                needsComeBackRefresh = false;
            }

            await base.OnAppearing();
        }

        public override async Task OnDisappearing()
        {
            // Stops background refreshes while the page is hidden; OnAppearing registers the
            // provider again.
            await workPoller.UnregisterWorkPollProvider(PrivacyPagePollerProvider.Id);
        }

        private void UpdatePrivacySettingsPolling()
        {
            // The check prevents a second registration when the page appears again without having
            // disappeared.
            if (!workPoller.HasRegisteredWorkFor(PollerFrequencyValue.Active, PrivacyPagePollerProvider.Id))
            {
                workPoller.RegisterWorkPollProvider(PrivacyPagePollerProvider, PollerFrequencyValue.Active);
            }
        }

        /// <summary>
        /// Called both during navigation and by the poller, so it must not assume `initializing` is
        /// already set.
        /// </summary>
        private async Task GetPrivacySettings()
        {
            // If the selected garage member is not a Vehicle, the cast yields null, and that null
            // is passed to the service.
            var vehicle = garageService.SelectedGarageMember as Vehicle;
            var privacySettings = await vehiclePrivacySettingsService.Get(vehicle, true);

            // Sets the telemetry and remote-location toggles. The handler ignores those
            // properties, so no guard is needed here.
            GetPendingStatus(privacySettings);

            LocationServicesForNavigationOn = !privacySettings.NavigationServicesDisabled;
            // Saves and restores the caller's flag: during OnNavigatingTo it stays true, and
            // during a poll it goes back to false.
            var wasInitializing = initializing;
            initializing = true;
            try
            {
                // Without the guard, a poll that picked up a new server value would fire a save of
                // that same value.
                ShowOwnersNameOnOtherAccounts = !privacySettings.OwnerInformationHidden;
            }
            finally
            {
                initializing = wasInitializing;
            }
        }

        private async Task NavigateToPrivacySettingsPageAsync(string serviceType)
        {
            // Records which setting was tapped; the command parameter is used as the event value.
            App.Localytics.TagEvent(AnalyticsEventTags.OwnerControls.PrivacySettingTapped, new Dictionary<string, string>()
            {
                { "Value", serviceType }
            });

            userDialogs.ShowLoading(StringResources.LoadingWithDots);
            // Builds a snapshot of the current toggles, with each On flag inverted into the
            // matching Disabled or Hidden field, for the detail page to edit.
            var vehiclePrivacySettings = new VehiclePrivacySettings()
            {
                Vin = vehiclePolicy.Vin,
                LocationServicesDisabled = !IsRemoteLocationServicesOn,
                NavigationServicesDisabled = !LocationServicesForNavigationOn,
                OwnerInformationHidden = !ShowOwnersNameOnOtherAccounts,
                TelemetryDisabled = !IsVehicleDataServicesOn
            };

            var navParams = new NavigationParameters { { "PrivacyPageType", serviceType }, { "VehiclePrivacySettings", vehiclePrivacySettings } };
            var result = await navigationService.NavigateTo<PrivacySettingsPageModel>(navParams);
            // On failure the refresh flag is left unchanged, so returning to this page will not
            // reload.
            if (!result.Success)
            {
                userDialogs.HideLoading();
                await HandleNavigationError(null, null, result.Exception);
                return;
            }

            needsComeBackRefresh = true;
            userDialogs.HideLoading();
        }

        /// <summary>
        /// The method is async void because it is an event handler, so its exceptions cannot reach
        /// a caller; that is why the save is wrapped in try/catch. Saving happens only when rider
        /// access is enabled; otherwise the toggle changes only locally.
        /// </summary>
        private async void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            if (!initializing)
            {
                if (e.PropertyName == nameof(ShowOwnersNameOnOtherAccounts))
                {
                    if (featureService.IsRiderAccessEnabled())
                    {
                        App.Localytics.TagEvent(AnalyticsEventTags.OwnerControls.ShowOwnerNamedToggled, new Dictionary<string, string>()
                        {
                            { "Value", ShowOwnersNameOnOtherAccounts.ToString() }
                        });

                        userDialogs.ShowLoading(StringResources.SavingText);

                        try
                        {
                            await UpdatePrivacySettingsAsync();
                        }
                        catch (Exception ex)
                        {
                            // Raising the flag keeps the rollback below from starting another
                            // save.
                            initializing = true;

                            this.Log().Error(ex, "Failed to update privacy settings");
                            await DisplayAlert(StringResources.GenericErrorTitle,
                                StringResources.VehiclePrivacySettingsError,
                                "Ok",
                                null,
                                ex);

                            // Reverts the toggle to its state before the failed save. For example,
                            // a failed change from true to false sets it back to true.
                            ShowOwnersNameOnOtherAccounts = !ShowOwnersNameOnOtherAccounts;
                            initializing = false;
                        }
                        // Reached after both success and a handled failure, so the loading
                        // indicator is always dismissed.
                        userDialogs.HideLoading();
                    }
                }
            }
        }

        private async Task UpdatePrivacySettingsAsync()
        {
            // Sends all four flags, not only the owner-name flag, so the other toggles must
            // already hold the server's or pending values.
            var vehiclePrivacySettings = new VehiclePrivacySettings
            {
                Vin = vehiclePolicy?.Vin,
                TelemetryDisabled = !IsVehicleDataServicesOn,
                LocationServicesDisabled = !IsRemoteLocationServicesOn,
                NavigationServicesDisabled = !LocationServicesForNavigationOn,
                OwnerInformationHidden = !ShowOwnersNameOnOtherAccounts
            };

            await vehiclePrivacySettingsService.Put(vehiclePrivacySettings);
        }

        private async Task OnBackAsync()
        {
            await navigationService.GoBack();
        }

        private void GetPendingStatus(VehiclePrivacySettings vehiclePrivacySettings)
        {
            // Starts from the server values. A pending preference then overrides the toggle to the
            // opposite of the stored flag.
            IsVehicleDataServicesOn = !vehiclePrivacySettings.TelemetryDisabled;
            IsRemoteLocationServicesOn = !vehiclePrivacySettings.LocationServicesDisabled;

            if (xamarinEssentialsService.PreferencesContainsKey(PendingTelemetryDisabledKey))
            {
                // If the pending value equals the server value, the server state is shown.
                // Otherwise the toggle takes the server flag itself. For example, server
                // TelemetryDisabled=false with pending true gives IsVehicleDataServicesOn=false,
                // showing the pending disabled state.
                if (xamarinEssentialsService.PreferencesGet(PendingTelemetryDisabledKey,
                    vehiclePrivacySettings.TelemetryDisabled) == vehiclePrivacySettings.TelemetryDisabled)
                {
                    IsVehicleDataServicesOn = !vehiclePrivacySettings.TelemetryDisabled;
                }
                else
                {
                    IsVehicleDataServicesOn = vehiclePrivacySettings.TelemetryDisabled;
                }
            }

            if (xamarinEssentialsService.PreferencesContainsKey(PendingRemoteLocationDisabledKey))
            {
                // Same rule as telemetry: whether it matches the server or not, the toggle ends as
                // the opposite of the pending value. The return only skips the mismatch
                // assignment.
                if (xamarinEssentialsService.PreferencesGet(PendingRemoteLocationDisabledKey,
                    vehiclePrivacySettings.LocationServicesDisabled) == vehiclePrivacySettings.LocationServicesDisabled)
                {
                    IsRemoteLocationServicesOn = !vehiclePrivacySettings.LocationServicesDisabled;
                    return;
                }

                IsRemoteLocationServicesOn = vehiclePrivacySettings.LocationServicesDisabled;
            }
        }
    }
}
