/*
 * Backs the settings screen, where each bindable property either reads a service or persisted
 * configuration value directly or hands a change to a command. That command persists the change,
 * updates shared state and tags an analytics event. The unit and screen-lock setters call commands
 * that are built fresh on each property read; these write the user repository, static or device
 * state and publish on the event hub. Navigation commands are built once in the constructor and
 * held in private-set properties. IsSNOEnabled is computed on navigation and kept current by an
 * authentication subscription that OnAppearing opens and OnDisappearing closes, so those two calls
 * stay paired.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Device;
using Splat;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Synchronizer2;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class SettingsPageModel : PageModelBase, IEnableLogger
    {
        // Fields
        private readonly IRideTypeService rideTypeService;
        private readonly IEventHub eventHub;
        private readonly INavigationService navigationService;
        private readonly IFeatureService featureService;
        private readonly IConfigurationService configurationService;
        private readonly ISingletonRepository<User> userRepository;
        private readonly IRidingConditionsService conditionsService;
        private readonly IAuthenticationService authenticationService;
        private readonly RiderProfileServiceClient riderProfileServiceClient;
        private readonly IScreenLocker screenLocker;
        private readonly IUserDialogs dialogService;
        private readonly IDeviceOSVersionService deviceOSVersionService;
        private readonly IAppSettingsService appSettingsService;
        private ISynchronizer synchronizer;

        /// <summary>
        /// Starts at USStandard, so the constructor's assignment below runs the unit command only
        /// when the static flag is metric.
        /// </summary>
        private SettingsPageMetricEnum currentUnitType = SettingsPageMetricEnum.USStandard;
        /// <summary>
        /// Subscription token for authentication-state messages; it is non-null only between
        /// OnAppearing and OnDisappearing.
        /// </summary>
        private object subToken;
        private bool showDebugInfo;

        // Constructors
        public SettingsPageModel(IConfigurationService configurationService,
                                 IFeatureService featureService,
                                 ISingletonRepository<User> userRepository,
                                 IRidingConditionsService conditionsService,
                                 IAuthenticationService authenticationService,
                                 IScreenLocker screenLocker,
                                 IUserDialogs dialogService,
                                 RiderProfileServiceClient riderProfileServiceClient,
                                 IRideTypeService rideTypeService,
                                 IEventHub eventHub,
                                 INavigationService navigationService,
                                 IDeviceOSVersionService deviceOSVersionService,
                                 IAppSettingsService appSettingsService,
                                 ISynchronizer synchronizer)
        {
            this.configurationService = configurationService;
            this.featureService = featureService;
            this.userRepository = userRepository;
            this.conditionsService = conditionsService;
            this.authenticationService = authenticationService;
            this.screenLocker = screenLocker;
            this.dialogService = dialogService;
            this.riderProfileServiceClient = riderProfileServiceClient;
            this.rideTypeService = rideTypeService;
            this.eventHub = eventHub;
            this.navigationService = navigationService;
            this.deviceOSVersionService = deviceOSVersionService;
            this.appSettingsService = appSettingsService;
            this.synchronizer = synchronizer;

            // Goes through the property setter: with the field at USStandard, a true
            // User.StaticUseMetricUnits makes the values differ, so UpdateUseMetricUnitsCommand
            // executes with true during construction, while a false flag changes nothing.
            this.CurrentUnitType = (int)(User.StaticUseMetricUnits
                                          ? SettingsPageMetricEnum.Metric
                                          : SettingsPageMetricEnum.USStandard);

                // The navigation commands are created once here, unlike the update commands, which
                // are rebuilt on every property read.
                this.DoneCommand = new CommandEx(() => this.navigationService.GoBack(),  "Settings Done Tap");

                this.ShowNotificationsPreferences =
                    new CommandEx(async () => await this.navigationService.NavigateTo<NotificationSettingsPageModel>(),  "Show Notifications Preferences Tap");
                    

                this.ShowAbout = new CommandEx(async () =>
                {
                    // The About tap is tagged in analytics before navigation starts.
                    App.Localytics.TagEvent(AnalyticsEventTags.SettingsPage.TapAbout);
                    await this.navigationService.NavigateTo<AboutPageModel>();
                },  "Show About Tap");


                // Wraps the method group, so the iOS version check in OnSelectLanguageTapped runs
                // again on each tap.
                this.ShowSelectLanguagePage = new CommandEx(OnSelectLanguageTapped);

            this.ShowDebugPage = new CommandEx(async () => await this.navigationService.NavigateTo<ConfigurationPageModel>(),  "Show Debug Page Tap");
            this.ShowIviDebugPage = new CommandEx(async () => await this.navigationService.NavigateTo<IviDebugPageModel>());

            // Resets the stored last-synchronized dates first and then runs a CVC synchronization,
            // so the sync starts from the reset dates.
            this.ForceResynchronization = new CommandEx(async () =>
            {
                IProgressDialog progressDialog = null;
                var hasError = false;

                try
                {
                    // An unauthenticated user gets an alert and an early return; the finally block
                    // still runs but finds no dialog and no error.
                    if (!this.authenticationService.IsUserAuthenticated)
                    {
                        this.dialogService.Alert("Please log in to continue");
                        return;
                    }

                    // The loading dialog appears only after the authentication check passes.
                    progressDialog = this.dialogService.Loading(StringResources.DialogSyncing);

                    await configurationService.ResetLastSynchronizedIndividualDates();

                    await this.synchronizer.Synchronize(SyncType.CVC, false);
                }
                catch (Exception e)
                {
                    // Any exception from the reset or the sync is logged and flagged rather than
                    // rethrown, so the command itself completes.
                    hasError = true;
                    this.Log().Error(e, "Failed to force re-synchronization of data.");
                }
                finally
                {
                    // The dialog is hidden before any failure alert is shown; the null check
                    // covers the unauthenticated return, where no dialog exists.
                    if (progressDialog?.IsShowing == true)
                    {
                        progressDialog.Hide();
                    }

                    if (hasError)
                    {
                        this.dialogService.Alert("Synchronization failed.  Please try again later.");
                    }
                }
            });
        }

        // Properties
        public int CurrentUnitType
        {
            get => (int)this.currentUnitType;

            set
            {
                // The int is compared with the stored enum's int and cast back; when it differs,
                // the field is updated and the command receives true only for Metric, e.g. setting
                // (int)Metric while at USStandard executes it with true.
                if (this.CurrentUnitType == value)
                {
                    return;
                }

                var newSetting = (SettingsPageMetricEnum)value;

                if (this.currentUnitType != newSetting)
                {
                    this.currentUnitType = newSetting;

                    UpdateUseMetricUnitsCommand.Execute(this.currentUnitType == SettingsPageMetricEnum.Metric);
                }

                this.RaisePropertyChanged();
            }
        }

        public bool IsScreenLockOn
        {
            // Reads the screen locker's state, not the persisted IsScreenLockOn property that
            // UpdateLockScreenCommand writes.
            get => this.screenLocker.IsScreenLockedOn;
            set
            {
                // Comparing against the locker's current state skips the command when the switch
                // already matches.
                if (this.IsScreenLockOn == value)
                {
                    return;
                }


                // The command persists the value, applies the lock and raises IsScreenLockOn
                // itself; this setter raises it again afterwards.
                UpdateLockScreenCommand.Execute(value);

                this.RaisePropertyChanged();
            }
        }


        public bool IsAutoPauseOn
        {
            // Stored under the persisted key IsImprovedGpsFilteringOn; the task is waited on
            // synchronously through Result in both getter and setter.
            get => this.configurationService.GetPersistedProperty<bool>("IsImprovedGpsFilteringOn").Result.Value;
            set
            {
                // Skips the write when the persisted value already equals the new one.
                if (this.IsAutoPauseOn == value)
                {
                    return;
                }

                var property = this.configurationService.GetPersistedProperty<bool>("IsImprovedGpsFilteringOn").Result;
                // Assigning Value on the persisted property is the only write; no analytics event
                // is tagged for this toggle.
                property.Value = value;

                this.RaisePropertyChanged();
            }
        }

        public CommandEx UpdateUseMetricUnitsCommand
        {
            get
            {
                // Each read of this property returns a new CommandEx, so callers such as the
                // CurrentUnitType setter get a fresh instance every time.
                return new CommandEx(
                    async (newValue) =>
                    {
                        var isAuthenticated = this.authenticationService.IsUserAuthenticated;
                        var isMetric = (bool)newValue;
                        // The repository is written only for a signed-in user, but the static flag
                        // and the change message are updated for everyone.
                        if (isAuthenticated)
                        {
                            await this.userRepository.Upsert(u => u.UseMetricUnits = isMetric);
                        }

                        User.StaticUseMetricUnits = (bool)newValue;

                        this.eventHub.Publish(new UseMetricChangedMessage(isMetric));

                        if (isAuthenticated == true)
                        {
                            // Network failures while pushing the rider profile are swallowed,
                            // leaving the local and static unit changes in place; any other
                            // exception is rethrown out of the command.
                            try
                            {
                                // Reads the user back after the upsert and sends its RiderProfile;
                                // a null user skips the upload.
                                var User = await this.userRepository.Get();
                                if (User != null)
                                {
                                    var profile = User.RiderProfile;

                                    await this.riderProfileServiceClient.UpdateRiderProfile(profile)
                                              .ConfigureAwait(true);
                                }
                            }
                            catch (Exception ex)
                            {
                                if (ex.IsNetworkException() == false)
                                {
                                    throw;
                                }
                            }
                        }

                        // Publishes UseMetricChangedMessage again after the profile upload
                        // attempt, then tags the toggle as ON for metric and OFF otherwise.
                        eventHub.Publish(new UseMetricChangedMessage(isMetric));

                        var eventArgs = new Dictionary<string, string> { { "Value", isMetric ? "ON" : "OFF" } };
                        App.Localytics.TagEvent(AnalyticsEventTags.SettingsPage.ToggleUnits, eventArgs);

                    });
            }
        }

        public bool ShouldShowDebugCell
        {
            get
            {
                // True in every environment except Prod.
                return !(AppConfig.Environment == AppEnvironment.Prod);
            }
        }

        public bool ShouldShowAutoPauseCell
        {
            get
            {
                return true;
            }
        }

        public bool ShouldShowForceResyncCell
        {
            get
            {
                // Evaluated on each read from the authentication service.
                return this.authenticationService.IsUserAuthenticated;
            }
        }

        public string SelectedSecondaryAppLanguage
        {
            get
            {
                var converter = new StringToTitleCaseConverter();
                // Converts the device culture's native name with StringToTitleCaseConverter,
                // passing the same culture as the conversion culture.
                return (string)converter.Convert(AppConfig.DeviceCultureInfo.NativeName, typeof(string), null, AppConfig.DeviceCultureInfo);
            }
        }


        public CommandEx UpdateLockScreenCommand
        {
            get
            {
                // Persists first, then applies the lock and notifies, so the stored value and the
                // screen locker agree before bindings re-read IsScreenLockOn.
                return new CommandEx(async (newValue) =>
                {
                    var isScreenLockOn = (bool)newValue;
                    var property = await this.configurationService.GetPersistedProperty<bool>("IsScreenLockOn");
                    property.Value = isScreenLockOn;


                    this.screenLocker.LockScreen(isScreenLockOn);

                    // Raised here as well, so the binding refreshes when the command is executed
                    // directly rather than through the setter.
                    RaisePropertyChanged(nameof(this.IsScreenLockOn));

                    var eventArgs = new Dictionary<string, string> { { "Value", isScreenLockOn ? "ON" : "OFF" } };
                    App.Localytics.TagEvent(AnalyticsEventTags.SettingsPage.ToggleKeepPhoneAwake, eventArgs);
                });
            }
        }


        public bool IsSNOEnabled
        {
            get
            {
                // Set only through the private setter, from OnNavigatingTo and from the
                // authentication subscription.
                return this.isSNOEnabled;
            }
            private set
            {
                if (this.isSNOEnabled == value)
                {
                    return;
                }

                this.isSNOEnabled = value;

                this.RaisePropertyChanged();
            }
        }


        public bool IsMotorcycleEnabled
        {
            get
            {
                return this.featureService.IsMotorcycleEnabled();
            }
        }

        public bool IsORVEnabled
        {
            get
            {
                // Always the negation of IsMotorcycleEnabled, so exactly one of these two is true.
                return !this.featureService.IsMotorcycleEnabled();
            }
        }

        /// <summary>
        /// Like the other command properties, the setter raises PropertyChanged only when a
        /// different instance is assigned, and the constructor is its only caller.
        /// </summary>
        public CommandEx ShowNotificationsPreferences
        {
            get => this.showNotificationsPreferences;
            private set
            {
                if (Equals(this.showNotificationsPreferences, value))
                {
                    return;
                }

                this.showNotificationsPreferences = value;
                this.RaisePropertyChanged();
            }
        }

        public CommandEx ShowAbout
        {
            get => this.showAbout;
            private set
            {
                if (Equals(this.showAbout, value))
                {
                    return;
                }

                this.showAbout = value;
                this.RaisePropertyChanged();
            }
        }

        public CommandEx ShowSelectLanguagePage
        {
            get => this.showSelectLanguagePage;
            private set
            {
                if (Equals(this.showSelectLanguagePage, value))
                {
                    return;
                }

                this.showSelectLanguagePage = value;
                this.RaisePropertyChanged();
            }
        }

        public CommandEx ShowDebugPage
        {
            get => this.showDebugPage;
            private set
            {
                if (Equals(this.showDebugPage, value))
                {
                    return;
                }

                this.showDebugPage = value;
                this.RaisePropertyChanged();
            }
        }

        public CommandEx ShowIviDebugPage
        {
            get => this.showIviDebugPage;
            private set
            {
                if (Equals(this.showIviDebugPage, value))
                {
                    return;
                }

                this.showIviDebugPage = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowAutoRidingConditionsPopup
        {
            // Backed by the riding-conditions service; the setter changes it immediately and then
            // persists the inverse flag on the user through the command.
            get => this.conditionsService.AutoPrompt;
            set
            {
                if (this.ShowAutoRidingConditionsPopup == value)
                {
                    return;
                }

                this.conditionsService.AutoPrompt = value;
                this.UpdateShowAutoRidingConditionPopupSettingCommand.Execute(value);
                this.RaisePropertyChanged();
            }
        }

        public bool ShouldShowNotificationsPreferences => true;

        public CommandEx UpdateShowAutoRidingConditionPopupSettingCommand
        {
            get
            {
                return new CommandEx(async (newValue) =>
                {
                    // The stored flag is the inverse: showing the popup means
                    // HasDisabledAutoRidingConditionsPrompt is false.
                    var showAutoTrailConditionPopup = (bool)newValue;

                    IProgressDialog progressDialog = null;
                    try
                    {
                        // Each save shows a loading dialog for the duration of the repository read
                        // and upsert.
                        progressDialog = this.dialogService.Loading(StringResources.SavingText);

                        var user = await this.userRepository.Get().ConfigureAwait(true);
                        // With no stored user nothing is written, but the saving dialog is still
                        // shown and hidden.
                        if (user != null)
                        {
                            await this.userRepository
                                      .Upsert(x => x.HasDisabledAutoRidingConditionsPrompt = !showAutoTrailConditionPopup)
                                      .ConfigureAwait(true);
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures are logged as warnings and not reported to the user, and the
                        // service's AutoPrompt keeps the value the setter already gave it.
                        this.Log().Warn(e, "Could not update setting -- SettingsPageModel.UpdateShowAutoRidingConditionPopupSettingCommand");
                    }
                    finally
                    {
                        if (progressDialog.IsShowing)
                        {
                            progressDialog.Hide();
                        }
                    }
                });
            }
        }
        public CommandEx ForceResynchronization
        {
            get => this.forceResynchronization;
            private set
            {
                if (Equals(this.forceResynchronization, value))
                {
                    return;
                }

                this.forceResynchronization = value;
                this.RaisePropertyChanged();
            }
        }

        public CommandEx DoneCommand
        {
            get => this.doneCommand;
            private set
            {
                if (Equals(this.doneCommand, value))
                {
                    return;
                }

                this.doneCommand = value;
                this.RaisePropertyChanged();
            }
        }

        public async Task OnSelectLanguageTapped()
        {
            App.Localytics.TagEvent(AnalyticsEventTags.SettingsPage.TapLanguage);
            // Opens the system language settings on iOS 13.0 or later; iOS 12, Android and other
            // platforms navigate to ChooseLanguagePageModel instead.
            if (Device.RuntimePlatform == Device.iOS && this.deviceOSVersionService.IsOSVersionGreaterOrEqualTo(13, 0))
            {
                this.appSettingsService.OpenLanguageSettings();
            }
            else
            {
                await this.navigationService.NavigateTo<ChooseLanguagePageModel>();
            }
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            // The base navigation handling runs before IsSNOEnabled is recalculated.
            await base.OnNavigatingTo(parameter);

            var isUserAuthenticated = this.authenticationService.IsUserAuthenticated;
            // Enabled only when the current ride type is SNO and a user is signed in; e.g. SNO
            // while signed out gives false.
            this.IsSNOEnabled = this.rideTypeService.CurrentRideType == AppSku.SNO
                                                        && isUserAuthenticated == true;
        }

        public override Task OnAppearing()
        {
            // The null check keeps repeated OnAppearing calls from subscribing twice.
            if (this.subToken == null)
            {
                this.subToken = this.eventHub
                                    .SubscribeOnUiThread<AuthenticationStateChangedMessage>(
                                         msg =>
                                         {
                                             // Uses the message's new state instead of querying
                                             // the authentication service, applying
                                             // OnNavigatingTo's rule to the state just reported.
                                             this.IsSNOEnabled = this.rideTypeService.CurrentRideType == AppSku.SNO &&
                                                                 msg.NewAuthenticationState == AuthenticationState.Authenticated;
                                         });
            }
            return base.OnAppearing();
        }

        public override Task OnDisappearing()
        {
            if (this.subToken != null)
            {
                this.eventHub.Unsubscribe<AuthenticationStateChangedMessage>(this.subToken);
                // Clearing the token lets the next OnAppearing subscribe again.
                this.subToken = null;
            }

            return base.OnDisappearing();
        }


        // Backing variables

        private bool isSNOEnabled;
        /// <summary>
        /// Backing fields for the command properties, assigned once in the constructor through the
        /// private setters.
        /// </summary>
        private CommandEx doneCommand;
        private CommandEx forceResynchronization;
        private CommandEx showNotificationsPreferences;
        private CommandEx showAbout;
        private CommandEx showSelectLanguagePage;
        private CommandEx showDebugPage;
        private CommandEx showIviDebugPage;
    }
}
