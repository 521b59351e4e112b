/*
 * Drives a privacy settings screen for one of three services (vehicle data, remote location, or
 * location for navigation), chosen by the page type passed in at navigation. Navigation supplies
 * the VIN; the settings are then fetched again for the selected garage member and the page text
 * and toggle are built from them. Turning a service on saves at once, while turning vehicle data
 * or remote location off first opens a confirmation popup whose confirm command sends the change.
 * A sent change is recorded under a preferences key and shown as pending until a poll, registered
 * on appearing and removed on disappearing, fetches settings that match it. A mutex keeps toggles
 * and poll refreshes from running together, and the initializing and InvokeToggle flags stop
 * toggle values set by code from being saved.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Services;
using DalleVik.Portable.WorkPoller;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class PrivacySettingsPageModel : PageModelBase
    {
        /// <summary>
        /// Key passed to the poll provider built in the constructor; that provider's Id is what
        /// gets registered, checked and unregistered.
        /// </summary>
        public const string PrivacySettingsPollerKey = nameof(PrivacySettingsPollerKey);

        /// <summary>
        /// Preferences key that holds the telemetry-disabled value last sent. While it exists the
        /// change counts as pending, and it is removed once fetched settings carry the same value.
        /// </summary>
        public const string PendingTelemetryDisabledKey = nameof(PendingTelemetryDisabledKey);

        /// <summary>
        /// Preferences key that holds the location-services-disabled value last sent, kept and
        /// cleared under the same rule as the telemetry key.
        /// </summary>
        public const string PendingRemoteLocationDisabledKey = nameof(PendingRemoteLocationDisabledKey);

        private readonly INavigationService navigationService;

        private readonly IUserDialogs usersDialogs;

        private readonly IVehiclePrivacySettingsService vehiclePrivacySettingsService;

        private readonly IEventHub eventHub;

        private readonly IActiveAlertStateService activeAlertStateService;

        private readonly IGarageService garageService;

        private readonly IVehicleSettingsService vehicleSettingsService;

        private readonly IWorkPoller workPoller;

        private readonly IXamarinEssentialsService xamarinEssentialsService;

        /// <summary>
        /// Raw page type from the navigation parameters. It is compared with resource strings to
        /// pick a service, so a value that matches none of them leaves the default content and the
        /// toggle unchanged.
        /// </summary>
        private string dataServiceType;

        private ObservableCollection<string> permissionUsecaseList = new ObservableCollection<string>();

        /// <summary>
        /// Held by ToggleServiceAsync and RefreshPrivacySettings, so a poll refresh cannot replace
        /// vehiclePrivacySettings while a toggle is being handled.
        /// </summary>
        private SafeMutex privacySettingsChangesMutex = new SafeMutex();

        /// <summary>
        /// True while page content is being built or a save is running. SetToggleValuesAsync
        /// returns at once and RefreshPrivacySettings skips while it is set.
        /// </summary>
        private bool initializing;

        /// <summary>
        /// Last fetched settings. Saves modify a Clone, so this copy only changes when the settings
        /// are fetched again.
        /// </summary>
        private VehiclePrivacySettings vehiclePrivacySettings;

        private string dataServiceTypeProperty;

        private string permissionDescriptionProperty;

        private string warningMessageProperty;

        private CommandEx backButtonCommand;

        private Vehicle selectedVehicle = null;

        private bool serviceIsToggled;

        /// <summary>
        /// When false, the next ToggleServiceAsync call only sets it back to true and returns, so
        /// one toggle invocation is used up without saving.
        /// </summary>
        private bool invokeToggle = true;

        private string toggleText;

        private WorkPollProvider privacySettingsPollerProvider;

        /// <summary>
        /// True from the moment a change is sent until fetched settings show it, or until the user
        /// cancels the popup.
        /// </summary>
        private bool dataServiceIsPending;

        /// <summary>
        /// Instance id of the last confirmation popup; refreshes are skipped while that popup is
        /// showing.
        /// </summary>
        private Guid popUpPageInstanceId;

        public PrivacySettingsPageModel(
            INavigationService navigationService,
            IUserDialogs usersDialogs,
            IVehiclePrivacySettingsService vehiclePrivacySettingsService,
            IEventHub eventHub,
            IActiveAlertStateService activeAlertStateService,
            IGarageService garageService,
            IVehicleSettingsService vehicleSettingsService,
            IWorkPoller workPoller,
            IXamarinEssentialsService xamarinEssentialsService)
        {
            this.navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
            this.usersDialogs = usersDialogs ?? throw new ArgumentNullException(nameof(usersDialogs));
            this.vehiclePrivacySettingsService = vehiclePrivacySettingsService ?? throw new ArgumentNullException(nameof(vehiclePrivacySettingsService));
            this.eventHub = eventHub ?? throw new ArgumentNullException(nameof(eventHub));
            this.activeAlertStateService = activeAlertStateService ?? throw new ArgumentNullException(nameof(activeAlertStateService));
            this.garageService = garageService ?? throw new ArgumentNullException(nameof(garageService));
            this.vehicleSettingsService = vehicleSettingsService ?? throw new ArgumentNullException(nameof(vehicleSettingsService));
            this.workPoller = workPoller ?? throw new ArgumentNullException(nameof(workPoller));
            this.xamarinEssentialsService = xamarinEssentialsService ?? throw new ArgumentNullException(nameof(xamarinEssentialsService));

            // The poll calls RefreshPrivacySettings and is limited by the combined focus,
            // authentication and connectivity state flags.
            this.PrivacySettingsPollerProvider = new WorkPollProvider(
                PrivacySettingsPollerKey,
                this.RefreshPrivacySettings,
                PollerAppStateValue.AppFocused | PollerAppStateValue.UserAuthenticated | PollerAppStateValue.HasNetworkConnectivity);
        }

        public string DataServiceType
        {
            get => this.dataServiceTypeProperty;
            set
            {
                // An ordinal string compare skips the change notification when the value is the
                // same; the other setters follow the same pattern.
                if (string.Equals(this.dataServiceTypeProperty, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.dataServiceTypeProperty = value;
                this.RaisePropertyChanged();
            }
        }

        public string PermissionDescription
        {
            get => this.permissionDescriptionProperty;
            set
            {
                if (string.Equals(this.permissionDescriptionProperty, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.permissionDescriptionProperty = value;
                this.RaisePropertyChanged();
            }
        }

        public string WarningMessage
        {
            get => this.warningMessageProperty;
            set
            {
                if (string.Equals(this.warningMessageProperty, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.warningMessageProperty = value;
                this.RaisePropertyChanged();
            }
        }

        public string VehicleType
        {
            get
            {
                // On the IND SKU this gives the lowercase bike word, otherwise the vehicle word.
                // It is formatted into the vehicle data service title, so a page type passed in
                // must match that title for the vehicle data branches to run.
                return AppConfig.AppSku != AppSku.IND ? StringResources.VehicleLowercase : StringResources.Bike.ToLower();
            }
        }

        public ObservableCollection<string> PermissionUsecaseList
        {
            get => this.permissionUsecaseList;
            set
            {
                // ObservableCollection uses reference equality here, so assigning any new
                // collection, even one with the same items, raises the notification.
                if (object.Equals(this.PermissionUsecaseList, value))
                {
                    return;
                }

                this.permissionUsecaseList = value;
                this.RaisePropertyChanged();
            }
        }

        public WorkPollProvider PrivacySettingsPollerProvider
        {
            get => this.privacySettingsPollerProvider;
            protected set
            {
                if (object.Equals(this.privacySettingsPollerProvider, value))
                {
                    return;
                }

                this.privacySettingsPollerProvider = value;
                this.RaisePropertyChanged();
            }
        }

        public bool ServiceIsToggled
        {
            get => this.serviceIsToggled;
            set
            {
                if (this.serviceIsToggled == value)
                {
                    return;
                }

                this.serviceIsToggled = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Lets a toggle command fired by a value change made in code be swallowed; see the
        /// invokeToggle field.
        /// </summary>
        public bool InvokeToggle
        {
            get => this.invokeToggle;
            set
            {
                if (this.invokeToggle == value)
                {
                    return;
                }

                this.invokeToggle = value;
                this.RaisePropertyChanged();
            }
        }

        public string ToggleText
        {
            get => this.toggleText;
            set
            {
                if (string.Equals(this.toggleText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.toggleText = value;
                this.RaisePropertyChanged();
            }
        }

        public bool DataServiceIsPending
        {
            get => this.dataServiceIsPending;
            set
            {
                if (this.dataServiceIsPending == value)
                {
                    return;
                }

                this.dataServiceIsPending = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Kept so RefreshPrivacySettings can ask the navigation service whether this popup is
        /// still open.
        /// </summary>
        public Guid PopUpPageInstanceId
        {
            get => this.popUpPageInstanceId;
            protected set
            {
                if (this.popUpPageInstanceId == value)
                {
                    return;
                }

                this.popUpPageInstanceId = value;
                this.RaisePropertyChanged();
            }
        }

        // Commands
        public System.Windows.Input.ICommand ShowPrivacyPolicyCommand
        {
            get
            {
                // A new Command is built on every read; only BackButtonCommand is cached.
                return new Command(async () =>
                {
                    await this.ShowPrivacyPolicyAsync();
                });
            }
        }

        public CommandEx ToggleServiceCommand
        {
            get
            {
                return new CommandEx(async () =>
                {
                    await this.ToggleServiceAsync();
                });
            }
        }

        public CommandEx BackButtonCommand
        {
            get
            {
                // Created once on first read and then reused.
                return this.backButtonCommand ?? (this.backButtonCommand = new CommandEx(this.OnBackAsync));
            }
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            // The parameter must be INavigationParameters that hold both PrivacyPageType and a
            // VehiclePrivacySettings with a non-blank Vin; otherwise MissingNavParamException is
            // thrown before any fetch.
            if (!(parameter is INavigationParameters parameters))
            {
                throw new MissingNavParamException("Nav params are in a format that was unexpected.");
            }

            if (!parameters.TryGetValue("PrivacyPageType", out this.dataServiceType))
            {
                throw new MissingNavParamException("Privacy page type not found.");
            }

            if (!parameters.TryGetValue("VehiclePrivacySettings", out this.vehiclePrivacySettings) ||
                string.IsNullOrWhiteSpace(this.vehiclePrivacySettings.Vin))
            {
                throw new MissingNavParamException("Vehicle privacy settings not found.");
            }

            // Only the VIN is taken from the passed settings. The settings are fetched again for
            // the selected garage member, which is null if it is not a Vehicle, and the passed VIN
            // is written back onto the result.
            var vin = this.vehiclePrivacySettings.Vin;
            this.selectedVehicle = this.garageService.SelectedGarageMember as Vehicle;
            this.vehiclePrivacySettings = await this.vehiclePrivacySettingsService.Get(this.selectedVehicle, true);
            this.vehiclePrivacySettings.Vin = vin;
            // Setting the flag around content building means any SetToggleValuesAsync call reached
            // while the toggle is set by code returns without saving.
            this.initializing = true;

            this.DataServiceType = this.dataServiceType;
            this.InitalizePageContent(this.DataServiceType);
            this.initializing = false;

            await base.OnNavigatingTo(parameters);
        }

        public override async Task OnNavigatingBackTo(object parameter)
        {
            // The two early-return values are the same strings the popup commands pass to
            // PopPopupAsync, so returning from a confirmation popup changes nothing here.
            var concreteVehicle = string.Format(StringResources.VehicleDataServices, this.VehicleType).ToTitleCase();

            if (parameter as string == StringResources.RemoteLocationServices ||
               parameter as string == concreteVehicle)
            {
                return;
            }

            // Other values are unboxed as bool, so a non-null value that is not a bool throws
            // InvalidCastException. True saves the current toggle; null or false sets the toggle
            // on without saving.
            if (parameter != null && (bool)parameter == true)
            {
                await this.SetToggleValuesAsync();
            }
            else
            {
                this.ServiceIsToggled = true;
            }
        }

        public override async Task OnDisappearing()
        {
            // Stops polling while the page is hidden; OnAppearing registers it again.
            await this.workPoller.UnregisterWorkPollProvider(this.PrivacySettingsPollerProvider.Id);
        }

        public override Task OnAppearing()
        {
            try
            {
                // A registration failure is logged as a warning, so the page still appears.
                this.UpdatePrivacySettingsPolling();
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "UpdatePrivacySettingsPolling Failed to pull refresh Privacy Settings");
            }

            return base.OnAppearing();
        }

        public void UpdatePrivacySettingsPolling()
        {
            // Registers only when the provider is not already registered at Active frequency, so
            // appearing again does not add a duplicate. executeImmediately is false, so no refresh
            // runs at registration.
            if (!this.workPoller.HasRegisteredWorkFor(PollerFrequencyValue.Active, this.PrivacySettingsPollerProvider.Id))
            {
                this.workPoller.RegisterWorkPollProvider(
                    this.PrivacySettingsPollerProvider,
                    PollerFrequencyValue.Active,
                    executeImmediately: false);
            }
        }

        public void InitalizePageContent(string serviceType)
        {
            // Default use-case list, used by the vehicle data service and kept when the page type
            // matches no branch; the other two branches replace it.
            this.PermissionUsecaseList = new ObservableCollection<string>()
            {
                string.Format(StringResources.NotifyIssueToVehicle, this.VehicleType),
                string.Format(StringResources.VehicleFeatures, StringExtensions.FirstCharToUpper(this.VehicleType)),
                StringResources.InteractivityMobileAndWeb,
                StringResources.OverTheAirUpdates,
                StringResources.RemoteServices
            };

            // Pending handling: if the stored value equals the fetched one, the server has applied
            // it, so the key is removed and the toggle follows the server. For example, stored
            // true and fetched TelemetryDisabled true gives toggle off and no pending flag.
            if (serviceType == string.Format(StringResources.VehicleDataServices, this.VehicleType).ToTitleCase())
            {
                this.PermissionDescription = string.Format(StringResources.VehicleDataServiceDescription, this.VehicleType);
                this.WarningMessage = string.Format(StringResources.VehicleDataServiceWarningMessage, this.VehicleType.ToLower());

                if (this.xamarinEssentialsService.PreferencesContainsKey(PendingTelemetryDisabledKey))
                {
                    if (this.xamarinEssentialsService.PreferencesGet(PendingTelemetryDisabledKey, this.vehiclePrivacySettings.TelemetryDisabled) ==
                        this.vehiclePrivacySettings.TelemetryDisabled)
                    {
                        this.DataServiceIsPending = false;

                        this.xamarinEssentialsService.PreferencesRemove(PendingTelemetryDisabledKey);

                        this.ServiceIsToggled = !this.vehiclePrivacySettings.TelemetryDisabled;
                    }
                    else
                    {
                        // Stored and fetched values differ, so the toggle takes the fetched
                        // TelemetryDisabled value, which is the opposite of the server state and
                        // so the state the user asked for. For example, stored true (turn off) and
                        // fetched false gives toggle off while pending.
                        this.DataServiceIsPending = true;

                        this.ServiceIsToggled = this.vehiclePrivacySettings.TelemetryDisabled;
                    }
                }
                else
                {
                    this.ServiceIsToggled = !this.vehiclePrivacySettings.TelemetryDisabled;
                }
            }

            if (serviceType == StringResources.RemoteLocationServices)
            {
                this.PermissionDescription = StringResources.RemoteLocationServiceDescription;
                this.WarningMessage = StringResources.RemoteLocationServiceWarningMessage;

                this.PermissionUsecaseList = new ObservableCollection<string>()
                {
                    string.Format(StringResources.VehicleLocationAndSecurity, StringExtensions.FirstCharToUpper(this.VehicleType)),
                    StringResources.GroupRideFeature,
                    StringResources.RideTrackingFeature,
                    StringResources.InteractivityMobileAndWeb
                };

                // Same pending rule as the telemetry branch, applied to LocationServicesDisabled.
                if (this.xamarinEssentialsService.PreferencesContainsKey(PendingRemoteLocationDisabledKey))
                {
                    if (this.xamarinEssentialsService.PreferencesGet(PendingRemoteLocationDisabledKey, this.vehiclePrivacySettings.LocationServicesDisabled) ==
                    this.vehiclePrivacySettings.LocationServicesDisabled)
                    {
                        this.DataServiceIsPending = false;

                        this.xamarinEssentialsService.PreferencesRemove(PendingRemoteLocationDisabledKey);

                        this.ServiceIsToggled = !this.vehiclePrivacySettings.LocationServicesDisabled;
                    }
                    else
                    {
                        this.DataServiceIsPending = true;

                        this.ServiceIsToggled = this.vehiclePrivacySettings.LocationServicesDisabled;
                    }
                }
                else
                {
                    this.ServiceIsToggled = !this.vehiclePrivacySettings.LocationServicesDisabled;
                }
            }

            // Navigation services keep no pending key, so the toggle always follows the fetched
            // value.
            if (serviceType == StringResources.LocationServicesForNavigation)
            {
                this.PermissionDescription = StringResources.LocationServiceForNavigationDescription;
                this.WarningMessage = StringResources.LocationServiceForNavigationWarningMessage;
                this.PermissionUsecaseList = new ObservableCollection<string>()
                {
                    StringResources.LiveTraffic,
                    StringResources.LiveWeather,
                    StringResources.ImprovedDestinationSearch,
                    StringResources.ImprovedTurnRouting,
                };

                this.ServiceIsToggled = !this.vehiclePrivacySettings.NavigationServicesDisabled;
            }

            // Computed after the branches so it reflects whatever toggle value they chose.
            this.ToggleText = this.ServiceIsToggled ? StringResources.On.ToUpper() : StringResources.Off.ToUpper();
        }

        public async Task ShowPrivacyPolicyAsync()
        {
            try
            {
                // The analytics tag and the navigation share one try, so a failure in either shows
                // the generic navigation error alert.
                var parameters = new WebViewArguments
                {
                    Title = StringResources.PrivacyPolicyTitle.SkuCasing(),
                    Url = AppConfig.PrivacyPolicyUrl
                };

                App.Localytics.TagEvent(AnalyticsEventTags.SettingsPage.TapPrivacyPolicy);
                await this.navigationService.NavigateTo<WebViewPageModel>(parameters);
            }
            catch (Exception ex)
            {
                await this.DisplayAlert(StringResources.GenericErrorTitle, StringResources.GenericNavigationError, "Ok", null, ex);
            }
        }

        private async Task ToggleServiceAsync()
        {
            // Uses up the single suppressed invocation set by UpdatePendingStatus.
            if (!this.InvokeToggle)
            {
                this.InvokeToggle = true;
                return;
            }

            // Tracks whether WaitAsync acquired the mutex; only then are the mutex released and
            // InvokeToggle reset.
            var isLocked = false;
            try
            {
                isLocked = await this.privacySettingsChangesMutex.WaitAsync();
                // ServiceIsToggled already holds the new position when this runs. On means save
                // now; off leads to a confirmation popup for vehicle data or remote location
                // instead of a direct save.
                if (this.ServiceIsToggled)
                {
                    await this.SetToggleValuesAsync();
                    return;
                }

                if (this.dataServiceType == string.Format(StringResources.VehicleDataServices, this.VehicleType).ToTitleCase())
                {
                    // The mutex is released once the popup has been shown, before the user
                    // confirms or cancels.
                    await this.ShowDisabledVehicleDataServicesConfirmationPopup();
                }

                if (this.dataServiceType == StringResources.RemoteLocationServices)
                {
                    await this.ShowDisableRemoteLocationServiceConfirmationPopUp();
                }
            }
            finally
            {
                if (isLocked)
                {
                    this.InvokeToggle = true;
                    this.privacySettingsChangesMutex.Release();
                }
            }
        }

        private async Task SetToggleValuesAsync()
        {
            // Skips saving while content is built, during another save, or while a failed save
            // reverts the toggle.
            if (this.initializing)
            {
                return;
            }

            // Value is sent as the disabled flag, the inverse of the toggle. For example, toggle
            // on gives "False".
            App.Localytics.TagEvent(
                AnalyticsEventTags.OwnerControls.PrivacyServicesToggled,
                new System.Collections.Generic.Dictionary<string, string>
                {
                    { "Service", this.dataServiceType },
                    { "Value", (!this.ServiceIsToggled).ToString() },
                });

            this.usersDialogs.ShowLoading(StringResources.SavingText);
            try
            {
                // Set for the whole save so a toggle command raised by the revert in the catch
                // block is skipped, and so are poll refreshes.
                this.initializing = true;

                // Only the flag for the current service type changes on the clone. Telemetry and
                // remote location also record a pending key, while navigation does not.
                var settings = this.vehiclePrivacySettings.Clone();
                var concreteVehicle = string.Format(StringResources.VehicleDataServices, this.VehicleType).ToTitleCase();

                if (this.dataServiceType == concreteVehicle)
                {
                    settings.TelemetryDisabled = !this.ServiceIsToggled;
                    this.xamarinEssentialsService.PreferencesSet(PendingTelemetryDisabledKey, !this.ServiceIsToggled);
                    this.DataServiceIsPending = true;
                }

                if (this.dataServiceType == StringResources.RemoteLocationServices)
                {
                    settings.LocationServicesDisabled = !this.ServiceIsToggled;
                    this.xamarinEssentialsService.PreferencesSet(PendingRemoteLocationDisabledKey, !this.ServiceIsToggled);
                    this.DataServiceIsPending = true;
                }

                if (this.dataServiceType == StringResources.LocationServicesForNavigation)
                {
                    settings.NavigationServicesDisabled = !this.ServiceIsToggled;
                }

                // The changed message carries the VIN and TelemetryDisabled whichever service was
                // changed.
                await this.vehiclePrivacySettingsService.Put(settings);
                this.eventHub.Publish(new VehiclePrivacySettingsChangedMessage(
                    settings.Vin,
                    settings.TelemetryDisabled));
            }
            catch (Exception ex)
            {
                // On failure the loading dialog is hidden here, and the method returns before the
                // ON/OFF text update and the second HideLoading below.
                this.usersDialogs.HideLoading();
                this.Log().Error(ex);
                await this.DisplayAlert(StringResources.GenericErrorTitle, StringResources.VehiclePrivacySettingsError, "Ok", null, ex);
                // Moves the toggle back to its previous position; initializing is still true here,
                // so this does not trigger another save.
                this.ServiceIsToggled = !this.ServiceIsToggled;
                this.initializing = false;
                return;
            }
            finally
            {
                this.initializing = false;
            }

            // Reached only after a successful Put and publish.
            this.ToggleText = this.ServiceIsToggled ? StringResources.On.ToUpper() : StringResources.Off.ToUpper();
            this.usersDialogs.HideLoading();
        }

        private async Task OnBackAsync()
        {
            await this.navigationService.GoBack();
        }

        private async Task ShowDisabledVehicleDataServicesConfirmationPopup()
        {
            // This title is also the popup key passed to PopPopupAsync and the value
            // OnNavigatingBackTo ignores.
            var vehicleDataServices = string.Format(StringResources.VehicleDataServices, this.VehicleType).ToTitleCase();

            var parameters = new NavigationParameters
            {
                { "PageTitle", vehicleDataServices },
                { "PageText", StringResources.VehicleDataServicesDisableMessage },
                { "ConfirmText", StringResources.VehicleDataServicesDisableConfirm },
                { "CancelText", StringResources.VehicleDataServicesDisableCancel },
                {
                    "ConfirmCommand", new CommandEx(async () =>
                    {
                        // Disabling errors are logged at Info level only; the finally block still
                        // sets the text to OFF, closes the popup and hides loading.
                        try
                        {
                            this.usersDialogs.ShowLoading(StringResources.SavingText);

                            await this.DisableAssociatedVehicleDataServices();
                        }
                        catch (Exception ex)
                        {
                            this.Log().Info(ex, $"Error turning off {vehicleDataServices}.");
                        }
                        finally
                        {
                            this.ToggleText = StringResources.Off.ToUpper();
                            await this.navigationService.PopPopupAsync(vehicleDataServices);
                            this.usersDialogs.HideLoading();
                        }
                    })
                },
                {
                    "CancelCommand", new CommandEx(async () =>
                    {
                        await this.navigationService.PopPopupAsync(vehicleDataServices);
                        // Cancel puts the toggle back on and clears pending; nothing is sent.
                        this.ServiceIsToggled = true;
                        this.ToggleText = StringResources.On.ToUpper();
                        this.DataServiceIsPending = false;
                    })
                }
            };

            // The returned instance id is stored so polling pauses while this popup is open.
            var navigationResult = await this.navigationService.NavigateToPopup<RideCommandDefaultPopupPageModel>(parameters);
            if (navigationResult.PageInstanceId.HasValue)
            {
                this.PopUpPageInstanceId = navigationResult.PageInstanceId.Value;
            }
        }

        private async Task ShowDisableRemoteLocationServiceConfirmationPopUp()
        {
            // Same flow as the vehicle data popup, closed under the RemoteLocationServices key.
            var parameters = new NavigationParameters
            {
                { "PageTitle", StringResources.RemoteLocationServicesDisableTitle },
                { "PageText", StringResources.RemoteLocationServicesDisableMessage },
                { "ConfirmText", StringResources.RemoteLocationServicesDisableConfirm },
                { "CancelText", StringResources.RemoteLocationServicesDisableCancel },
                {
                    "ConfirmCommand", new CommandEx(async () =>
                    {
                        try
                        {
                            this.usersDialogs.ShowLoading(StringResources.SavingText);

                            await this.DisableAssociatedRemoteLocationServices();
                        }
                        catch (Exception ex)
                        {
                            this.Log().Info(ex, "Error turning off Remote Location Service.");
                        }
                        finally
                        {
                            this.ToggleText = StringResources.Off;
                            await this.navigationService.PopPopupAsync(StringResources.RemoteLocationServices);
                            this.usersDialogs.HideLoading();
                        }
                    })
                },
                {
                    "CancelCommand", new CommandEx(async () =>
                    {
                        // Cancel restores the toggle and clears pending without sending anything.
                        this.ServiceIsToggled = true;
                        this.ToggleText = StringResources.On;
                        await this.navigationService.PopPopupAsync(StringResources.RemoteLocationServices);
                        this.DataServiceIsPending = false;
                    })
                }
            };

            // Stored so RefreshPrivacySettings skips while this popup is showing.
            var navigationResult = await this.navigationService.NavigateToPopup<RideCommandDefaultPopupPageModel>(parameters);
            if (navigationResult.PageInstanceId.HasValue)
            {
                this.PopUpPageInstanceId = navigationResult.PageInstanceId.Value;
            }
        }

        private async Task DisableAssociatedRemoteLocationServices()
        {
            // The pending key and flag are set before any remote call, so they are already
            // recorded if a later step throws.
            var privacySettings = this.vehiclePrivacySettings.Clone();
            privacySettings.LocationServicesDisabled = true;
            this.xamarinEssentialsService.PreferencesSet(PendingRemoteLocationDisabledKey, true);
            this.DataServiceIsPending = true;

            // Automatic ride tracking and showing the current ride on the map are turned off
            // together with location services.
            var vehicleSettings = new VehicleSettings
            {
                Vin = privacySettings.Vin,
                AutomaticRideTracking = false,
                ShowCurrentRideOnMap = false
            };

            var vehicle = await this.garageService.GetVehicleByVIN(privacySettings.Vin);
            // Bump alerts keep their current setting, and only location alerts are turned off.
            var bumpAlertEnabled = vehicle.ConnectedVehicleData.SecuritySettings.BumpAlert;

            await this.activeAlertStateService.UpdateLocationAlertSettings(
                vehicle: vehicle,
                shouldSendLocationAlerts: false,
                shouldSendBumpAlerts: bumpAlertEnabled);

            // Vehicle settings are posted before the privacy Put, so if an earlier step throws the
            // privacy settings are not sent and the exception reaches the confirm command.
            await this.vehicleSettingsService.Post(privacySettings.Vin, vehicleSettings);

            await this.vehiclePrivacySettingsService.Put(privacySettings);
            this.eventHub.Publish(new VehiclePrivacySettingsChangedMessage(
                privacySettings.Vin,
                privacySettings.TelemetryDisabled));
        }

        private async Task DisableAssociatedVehicleDataServices()
        {
            var privacySettings = this.vehiclePrivacySettings.Clone();
            // Reached after the user switched the toggle off, so !ServiceIsToggled is true and
            // telemetry is disabled.
            privacySettings.TelemetryDisabled = !this.ServiceIsToggled;
            this.xamarinEssentialsService.PreferencesSet(PendingTelemetryDisabledKey, !this.ServiceIsToggled);
            this.DataServiceIsPending = true;

            // Location services are also disabled, with their own pending key, when they are still
            // on. For example, LocationServicesDisabled false becomes true; unlike the remote
            // location confirm, no vehicle settings or alert changes are made.
            if (!privacySettings.LocationServicesDisabled)
            {
                privacySettings.LocationServicesDisabled = !this.ServiceIsToggled;
                this.xamarinEssentialsService.PreferencesSet(PendingRemoteLocationDisabledKey, !this.ServiceIsToggled);
            }

            await this.vehiclePrivacySettingsService.Put(privacySettings);
            this.eventHub.Publish(new VehiclePrivacySettingsChangedMessage(
                privacySettings.Vin,
                privacySettings.TelemetryDisabled));
        }

        private async Task RefreshPrivacySettings()
        {
            // Skipped during a build or save, and while the confirmation popup is open, so a
            // refresh cannot overwrite the toggle the user is deciding on.
            if (this.initializing || this.navigationService.IsShowingPopup(this.PopUpPageInstanceId))
            {
                return;
            }

            var isLocked = false;
            try
            {
                isLocked = await this.privacySettingsChangesMutex.WaitAsync();
                // The VIN is kept across the fetch and written back, as in OnNavigatingTo.
                var vin = this.vehiclePrivacySettings.Vin;
                this.selectedVehicle = this.garageService.SelectedGarageMember as Vehicle;
                this.vehiclePrivacySettings = await this.vehiclePrivacySettingsService.Get(this.selectedVehicle, true);
                this.vehiclePrivacySettings.Vin = vin;
                this.UpdatePendingStatus();
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "RefreshPrivacySettings Failed to refresh Privacy Settings");
            }
            finally
            {
                if (isLocked)
                {
                    // InvokeToggle is reset here even if no toggle command used up the suppression
                    // set by UpdatePendingStatus.
                    this.InvokeToggle = true;
                    this.privacySettingsChangesMutex.Release();
                }
            }
        }

        private void UpdatePendingStatus()
        {
            var concreteVehicle = string.Format(StringResources.VehicleDataServices, this.VehicleType).ToTitleCase();

            // If a telemetry change is still pending (stored value differs from fetched), this
            // returns without rebuilding, so the page keeps showing the requested state. A match
            // clears the key and falls through to the rebuild.
            if (this.DataServiceType == concreteVehicle)
            {
                if (this.xamarinEssentialsService.PreferencesContainsKey(PendingTelemetryDisabledKey))
                {
                    if (this.xamarinEssentialsService.PreferencesGet(PendingTelemetryDisabledKey, this.vehiclePrivacySettings.TelemetryDisabled) ==
                    this.vehiclePrivacySettings.TelemetryDisabled)
                    {
                        this.DataServiceIsPending = false;

                        this.xamarinEssentialsService.PreferencesRemove(PendingTelemetryDisabledKey);
                    }
                    else
                    {
                        return;
                    }
                }
            }

            // Same rule for a pending remote location change.
            if (this.DataServiceType == StringResources.RemoteLocationServices)
            {
                if (this.xamarinEssentialsService.PreferencesContainsKey(PendingRemoteLocationDisabledKey))
                {
                    if (this.xamarinEssentialsService.PreferencesGet(PendingRemoteLocationDisabledKey, this.vehiclePrivacySettings.LocationServicesDisabled) ==
                    this.vehiclePrivacySettings.LocationServicesDisabled)
                    {
                        this.DataServiceIsPending = false;

                        this.xamarinEssentialsService.PreferencesRemove(PendingRemoteLocationDisabledKey);
                    }
                    else
                    {
                        return;
                    }
                }
            }

            // InvokeToggle is set to false before rebuilding, so a toggle command fired by the
            // rebuild's ServiceIsToggled change is swallowed instead of saving. Because the key
            // was removed, the rebuild takes the no-pending branch.
            if (!string.IsNullOrEmpty(this.DataServiceType))
            {
                this.InvokeToggle = false;
                this.InitalizePageContent(this.DataServiceType);
            }
        }
    }
}
