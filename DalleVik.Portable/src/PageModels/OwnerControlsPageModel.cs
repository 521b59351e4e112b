/*
 * Backs the owner controls screen for the vehicle that the garage service currently has selected.
 * OnNavigatingTo reads the rider id, vehicle policy and VIN from the navigation parameters. It
 * then sets visibility flags from app feature flags, the policy's permissions and per-vehicle FCS
 * lookups, loads ride and security settings, and subscribes to change events on the vehicle and
 * its connected data. Most alert and ignition properties are computed from the selected vehicle's
 * data rather than stored, so RaiseVehiclePropertyChanges re-notifies all of them whenever the
 * vehicle, its connected data or the alert state service reports a change. Ride tracking toggles
 * post both flags to the vehicle settings service unless the initializing flag or
 * ShouldUpdateVehicleRideSettings holds them back. Location and bump alert toggles go through the
 * active alert state service.
 */
using Acr.UserDialogs;
using MongoDB.Bson;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.ConnectedVehicle;
using RoleService.Contracts;
using Splat;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Page model for the owner controls page.
    /// </summary>
    public class OwnerControlsPageModel : PageModelBase
    {
        /// <summary>
        /// Services passed to the constructor; the constructor throws ArgumentNullException for the
        /// first nine when they are null.
        /// </summary>
        private readonly INavigationService navigationService;
        private readonly IUserDialogs userDialogs;
        private readonly IFeatureService featureService;
        private readonly IVehicleSettingsService vehicleSettingsService;
        private readonly IConnectedVehicleIgnitionSecurityService connectedVehicleIgnitionSecurityService;
        private readonly IConnectedVehicleSecuritySettingsService connectedVehicleSecuritySettingsService;
        private readonly IGarageService garageService;
        private readonly IActiveAlertStateService activeAlertStateService;
        private readonly IVehiclePrivacySettingsService vehiclePrivacySettingsService;
        private readonly IThreadInvocationHelper threadHelper;
        private readonly IFCSService fcsService;

        /// <summary>
        /// Set from the RiderId navigation parameter; parsed as an ObjectId for the ownership
        /// permission check and forwarded to the privacy page.
        /// </summary>
        private string riderId;
        /// <summary>
        /// True while OnNavigatingTo loads stored values and while a ride settings error alert is
        /// open, so ride tracking setters that fire in that time do not post settings back.
        /// </summary>
        private bool initializing;
        /// <summary>
        /// When true, the ignition security getter and ShowIgnitionSecurityAsync write the current
        /// VIN and status to the console or debug output.
        /// </summary>
        private bool showDebugInfo;

        /// <summary>
        /// Set from the VehiclePolicy navigation parameter; checked for the transfer_ownership
        /// permission and passed on to the privacy page.
        /// </summary>
        private VehiclePolicyContract vehiclePolicy;

        /// <summary>
        /// Null when no vehicle is selected or it has no connected data; every getter that reads it
        /// uses null-conditional access, so missing data reads as false.
        /// </summary>
        private VehicleSecuritySettings VehicleSecuritySettings => SelectedVehicle?.ConnectedVehicleData?.SecuritySettings;

        /// <summary>
        /// Vehicle object is - in the process of page creation via <see cref="OnNavigatingTo"/> - part of the navigation param.
        /// After it was passed to the page, it should be accessible via <see cref="IGarageService.SelectedGarageMember"/>.
        /// </summary>
        public Vehicle SelectedVehicle => this.garageService.SelectedGarageMember as Vehicle;

        /// <summary>
        /// Expression-bodied, so each read builds a new CommandEx, unlike the back and bump alert
        /// commands, which are created once and cached.
        /// </summary>
        public ICommand NavigateToVehicleDataLocationPageCommand => new CommandEx(NavigateToVehicleDataLocationPageAsync);

        public ICommand NavigateToPrivacyPageCommand => new CommandEx(NavigateToPrivacyPageAsync);

        public ICommand NavigateToTransferOwnershipPageCommand => new CommandEx(NavigateToTransferOwnershipPageAsync);

        private CommandEx backButtonCommand;
        /// <summary>
        /// Created on first read and cached, so every binding gets the same command instance.
        /// </summary>
        public CommandEx BackButtonCommand => backButtonCommand ?? (backButtonCommand = new CommandEx(OnBackAsync));

        private string numRidersText = "14 riders";

        public string NumRidersText
        {
            get => this.numRidersText;

            set
            {
                // Ordinal comparison, so only an exact text change raises PropertyChanged; the
                // setters below use the same equality guard to avoid redundant notifications.
                if (string.Equals(this.numRidersText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.numRidersText = value;
                RaisePropertyChanged(nameof(NumRidersText));
            }
        }

        public string VehicleType
        {
            get
            {
                // The IND SKU uses the lowercased bike resource and every other SKU uses the
                // lowercase vehicle resource; the two format properties below insert this word.
                switch (AppConfig.AppSku)
                {
                    case AppSku.IND:
                        {
                            return StringResources.Bike.ToLower();
                        }

                    default: return StringResources.VehicleLowercase;
                }
            }
        }

        /// <summary>
        /// Inserts VehicleType into the list item format string and title-cases the whole result.
        /// </summary>
        public string GarageHomePageOwnerControlsListViewItemText => string.Format(StringResources.GarageHomePageOwnerControlsListViewItem, this.VehicleType).ToTitleCase();

        /// <summary>
        /// Inserts VehicleType into the location alerts format string and upper-cases only its
        /// first character, leaving the rest as formatted.
        /// </summary>
        public string LocationAlertsInfoText => string.Format(StringResources.LocationAlertsInfo, this.VehicleType).FirstCharToUpper();

        /// <summary>
        /// Starts true and OnNavigatingTo sets it true again.
        /// </summary>
        private bool isVehicleDataAndLocationVisible = true;

        public bool IsVehicleDataAndLocationVisible
        {
            get => this.isVehicleDataAndLocationVisible;

            set
            {
                if (this.isVehicleDataAndLocationVisible == value)
                {
                    return;
                }

                this.isVehicleDataAndLocationVisible = value;
                RaisePropertyChanged(nameof(IsVehicleDataAndLocationVisible));
            }
        }

        private bool isPrivacyVisible = true;

        public bool IsPrivacyVisible
        {
            get => this.isPrivacyVisible;

            set
            {
                if (this.isPrivacyVisible == value)
                {
                    return;
                }

                this.isPrivacyVisible = value;
                RaisePropertyChanged(nameof(IsPrivacyVisible));
            }
        }

        /// <summary>
        /// False until OnNavigatingTo checks the rider access flag and the policy permission;
        /// OnBackAsync also uses it to pick where back navigation goes.
        /// </summary>
        private bool isTransferOwnershipVisible;

        public bool IsTransferOwnershipVisible
        {
            get => this.isTransferOwnershipVisible;

            set
            {
                if (this.isTransferOwnershipVisible == value)
                {
                    return;
                }

                this.isTransferOwnershipVisible = value;
                RaisePropertyChanged(nameof(IsTransferOwnershipVisible));
            }
        }

        /// <summary>
        /// Result of the per-model FCS lookup in OnNavigatingTo; it is ANDed with the app flag into
        /// IsIgnitionSecurityEnabled and required again in OnNavigatingBackTo.
        /// </summary>
        private bool isFcsEnabledIgnitionSecurity;

        public bool IsFcsEnabledIgnitionSecurity
        {
            get { return this.isFcsEnabledIgnitionSecurity; }
            set
            {
                if (this.isFcsEnabledIgnitionSecurity == value)
                {
                    return;
                }

                this.isFcsEnabledIgnitionSecurity = value;
                RaisePropertyChanged(nameof(IsFcsEnabledIgnitionSecurity));
            }
        }

        private CommandEx updateShouldSendBumpAlertsCommand;

        /// <summary>
        /// Ignores the command argument; each execution flips ShouldSendBumpAlerts through its
        /// setter, so the change reaches the alert state service.
        /// </summary>
        public CommandEx UpdateShouldSendBumpAlertsCommand => updateShouldSendBumpAlertsCommand ?? (updateShouldSendBumpAlertsCommand = new CommandEx(arg => OnUpdateShouldSendBumpAlerts()));

        private CommandEx updateRideTrackingPreferenceCommand;

        /// <summary>
        /// Ignores the argument and flips only IsShowCurrentRideOnMap; automatic tracking has no
        /// command here.
        /// </summary>
        public CommandEx UpdateRideTrackingPreferenceCommand => updateRideTrackingPreferenceCommand ?? (updateRideTrackingPreferenceCommand = new CommandEx(arg => OnUpdateRideTrackingPreference()));

        public ICommand NavigateToPinRecoveryPageCommand => new CommandEx(NavigateToPinRecoveryPageAsync);

        /// <summary>
        /// Read once from the feature service in the constructor; it gates both loading ride
        /// settings on navigation and syncing them when Vehicle.VehicleSettings changes.
        /// </summary>
        private bool isRideRecordingPlusEnabled;

        public bool IsRideRecordingPlusEnabled
        {
            get { return this.isRideRecordingPlusEnabled; }
            set
            {
                if (this.isRideRecordingPlusEnabled == value)
                {
                    return;
                }

                this.isRideRecordingPlusEnabled = value;
                RaisePropertyChanged(nameof(IsRideRecordingPlusEnabled));
            }
        }

        private bool isAutomaticRideTracking;

        public bool IsAutomaticRideTracking
        {
            get { return this.isAutomaticRideTracking; }
            set
            {
                if (this.isAutomaticRideTracking == value)
                {
                    return;
                }

                this.isAutomaticRideTracking = value;
                // The field is updated before this call, and UpdateVehicleRideSettingsAsync reads
                // both properties when it runs, so the posted settings already hold the new value.
                OnAutomaticRideTrackingChanged();
                RaisePropertyChanged(nameof(IsAutomaticRideTracking));
            }
        }

        private bool isShowCurrentRideOnMap;

        public bool IsShowCurrentRideOnMap
        {
            get { return this.isShowCurrentRideOnMap; }
            set
            {
                if (this.isShowCurrentRideOnMap == value)
                {
                    return;
                }

                this.isShowCurrentRideOnMap = value;
                // Also raises a change for the command property, so bindings re-read it.
                RaisePropertyChanged(nameof(UpdateRideTrackingPreferenceCommand));
                // Both ride tracking properties post the same combined VehicleSettings, so
                // changing either one sends the current values of both.
                OnAutomaticRideTrackingChanged();
                RaisePropertyChanged(nameof(IsShowCurrentRideOnMap));
            }
        }

        /// <summary>
        /// TRUE if location status of the vehicle is set to ON otherwise FALSE
        /// </summary>
        public bool ShouldSendLocationAlerts
        {
            // Only a case-insensitive match to On counts; null settings, a null state or any other
            // string reads as false.
            get => VehicleSecuritySettings?.LocationAlertState?.IsEqualTo(VehicleSecurityStateValue.On, StringComparison.InvariantCultureIgnoreCase) == true;

            set
            {
                // Compares against the computed getter because the property has no backing field;
                // the shown value changes only when the vehicle's security settings change.
                if (ShouldSendLocationAlerts == value)
                {
                    return;
                }

                // Enum names On or Off, compared with the stored string by ordinal equality; the
                // service is called only when the stored state differs from the request.
                var newState = value ? VehicleSecurityStateValue.On.ToString() : VehicleSecurityStateValue.Off.ToString();

                if (VehicleSecuritySettings != null && VehicleSecuritySettings.LocationAlertState != newState)
                {
                    // The service receives only the vehicle and not newState, so the guard above
                    // decides whether a call is made at all.
                    activeAlertStateService.ToggleLocationAlerts(SelectedVehicle);
                }

                // HasPendingLocationAlertSettings depends on ShouldSendLocationAlerts, so it is
                // re-raised with it.
                RaisePropertyChanged(nameof(HasPendingLocationAlertSettings));
                RaisePropertyChanged(nameof(ShouldSendLocationAlerts));
            }
        }

        /// <summary>
        /// TRUE if vehicle should send bump alerts otherwise FALSE
        /// </summary>
        public bool ShouldSendBumpAlerts
        {
            // Reads false when security settings are missing.
            get => VehicleSecuritySettings?.BumpAlert ?? false;

            set
            {
                if (ShouldSendBumpAlerts == value)
                {
                    return;
                }

                if (VehicleSecuritySettings != null && VehicleSecuritySettings.BumpAlert != value)
                {
                    // Sends the current location alert state together with the new bump value, so
                    // both travel in one update.
                    activeAlertStateService.UpdateLocationAlertSettings(SelectedVehicle, ShouldSendLocationAlerts, value);
                }

                // Re-raises the command property as well as the value so bindings refresh both.
                RaisePropertyChanged(nameof(UpdateShouldSendBumpAlertsCommand));
                RaisePropertyChanged(nameof(ShouldSendBumpAlerts));
            }
        }

        /// <summary>
        /// TRUE if there is a pending alert setting change for this vehicle
        /// </summary>
        public bool HasPendingLocationAlertSettings => (VehicleSecuritySettings?.HasPendingSettingChange ?? false) && ShouldSendLocationAlerts;

        /// <summary>
        /// TRUE if the vehicle's overall privacy settings has location services disabled, otherwise FALSE.
        /// </summary>
        public bool IsLocationServiceDisabled => SelectedVehicle?.PrivacySettings?.LocationServicesDisabled == true;

        /// <summary>
        /// Set from the app flag in the constructor, then narrowed in OnNavigatingTo by the
        /// per-model FCS result; the setter also re-notifies the two properties computed from it.
        /// </summary>
        private bool isIgnitionSecurityEnabled;
        /// <summary>TRUE if the ign sec feature flag is enabled and the vehicle has FCS support</summary>
        public bool IsIgnitionSecurityEnabled
        {
            get { return this.isIgnitionSecurityEnabled; }
            protected set
            {
                if (this.isIgnitionSecurityEnabled == value)
                {
                    return;
                }

                this.isIgnitionSecurityEnabled = value;
                RaisePropertyChanged(nameof(IsIgnitionSecurityVisible));
                RaisePropertyChanged(nameof(VehicleIgnitionSecurityStatus));
                RaisePropertyChanged(nameof(IsIgnitionSecurityEnabled));
            }
        }

        private bool isRiderAccessEnabled;
        /// <summary>
        /// TRUE if the 'Rider Access' feature flag is enabled
        /// </summary>
        public bool IsRiderAccessEnabled
        {
            get { return this.isRiderAccessEnabled; }
            set
            {
                if (this.isRiderAccessEnabled == value)
                {
                    return;
                }

                this.isRiderAccessEnabled = value;
                RaisePropertyChanged(nameof(IsRiderAccessEnabled));
            }
        }

        private bool isLocationAlertsEnabled;
        /// <summary>
        /// TRUE if the 'LocationTracking' feature flag is enabled and this rider has the required permission settings
        /// </summary>
        public bool IsLocationAlertsEnabled
        {
            get { return this.isLocationAlertsEnabled; }
            set
            {
                if (this.isLocationAlertsEnabled == value)
                {
                    return;
                }

                this.isLocationAlertsEnabled = value;
                RaisePropertyChanged(nameof(IsLocationAlertsEnabled));
            }
        }

        private bool isRemoteEnabled;
        /// <summary>
        /// TRUE if the vehicle has remote FCS support
        /// </summary>
        public bool IsRemoteEnabled
        {
            get { return this.isRemoteEnabled; }
            set
            {
                if (this.isRemoteEnabled == value)
                {
                    return;
                }

                this.isRemoteEnabled = value;
                RaisePropertyChanged(nameof(IsRemoteEnabled));
            }
        }

        /// <summary>
        /// Turned off briefly while values are copied from Vehicle.VehicleSettings, so values that
        /// came from the vehicle are not posted straight back to the service.
        /// </summary>
        private bool shouldUpdateVehicleRideSettings = true;
        /// <summary>
        /// TRUE if we should update the ride settings of the <see cref="SelectedVehicle"/>.
        /// </summary>
        public bool ShouldUpdateVehicleRideSettings
        {
            get { return this.shouldUpdateVehicleRideSettings; }
            protected set
            {
                if (this.shouldUpdateVehicleRideSettings == value)
                {
                    return;
                }

                this.shouldUpdateVehicleRideSettings = value;
                RaisePropertyChanged(nameof(ShouldUpdateVehicleRideSettings));
            }
        }

        /// <summary>
        /// TRUE if the ignition security system is enabled and we have a valid vehicle ignition security status to display, otherwise FALSE.
        /// </summary>
        public bool IsIgnitionSecurityVisible
        {
            get
            {
                var isVisible = false;
                // Visible only when the feature is on and a status exists that is not Unknown;
                // VehicleIgnitionSecurityStatus is already null when the feature is off.
                if (IsIgnitionSecurityEnabled && VehicleIgnitionSecurityStatus != null && VehicleIgnitionSecurityStatus.Status != IgnitionSecurityStatus.Unknown)
                {
                    isVisible = true;
                }

                return isVisible;
            }
        }

        /// <summary>
        /// Gets the vehicle ignition security status for the selected vehicle
        /// </summary>
        public VehicleIgnitionSecurityStatus VehicleIgnitionSecurityStatus
        {
            get
            {
                // Returns null when the feature is off, no vehicle is selected or the connected
                // data has no status; the vehicle data is read again on every access.
                VehicleIgnitionSecurityStatus status = null;

                if (IsIgnitionSecurityEnabled && SelectedVehicle != null)
                {
                    if (SelectedVehicle.ConnectedVehicleData?.IgnitionSecurityStatus != null)
                    {
                        status = SelectedVehicle.ConnectedVehicleData.IgnitionSecurityStatus;
                    }
                }

                if (showDebugInfo)
                {
                    Console.WriteLine($"IgnitionSecurity: {status?.VIN} {status?.Status}");
                }

                return status;
            }
        }

        private ICommand showIgnitionSecurityCommand;
        public ICommand ShowIgnitionSecurityCommand => showIgnitionSecurityCommand ?? (showIgnitionSecurityCommand = new CommandEx(ShowIgnitionSecurityAsync));

        /// <summary>
        /// Creates a new instance of the page model.
        /// </summary>
        /// <param name="userDialogs">The user dialogs service</param>
        /// <param name="navigationService">The navigation service</param>
        /// <exception cref="System.ArgumentNullException">Thrown when a required service is missing</exception>
        public OwnerControlsPageModel(
            IUserDialogs userDialogs,
            INavigationService navigationService,
            IFeatureService featureService,
            IVehicleSettingsService vehicleSettingsService,
            IConnectedVehicleIgnitionSecurityService connectedVehicleIgnitionSecurityService,
            IConnectedVehicleSecuritySettingsService connectedVehicleSecuritySettingsService,
            IGarageService garageService,
            IActiveAlertStateService activeAlertStateService,
            IVehiclePrivacySettingsService vehiclePrivacySettingsService,
            IThreadInvocationHelper threadHelper,
            IFCSService fcsService)
        {
            // Each of these nine services is required; a null argument throws
            // ArgumentNullException named after that parameter.
            this.navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
            this.userDialogs = userDialogs ?? throw new ArgumentNullException(nameof(userDialogs));
            this.featureService = featureService ?? throw new ArgumentNullException(nameof(featureService));
            this.vehicleSettingsService = vehicleSettingsService ?? throw new ArgumentNullException(nameof(vehicleSettingsService));
            this.connectedVehicleIgnitionSecurityService = connectedVehicleIgnitionSecurityService ?? throw new ArgumentNullException(nameof(connectedVehicleIgnitionSecurityService));
            this.connectedVehicleSecuritySettingsService = connectedVehicleSecuritySettingsService ?? throw new ArgumentNullException(nameof(connectedVehicleSecuritySettingsService));
            this.garageService = garageService ?? throw new ArgumentNullException(nameof(garageService));
            this.activeAlertStateService = activeAlertStateService ?? throw new ArgumentNullException(nameof(activeAlertStateService));
            this.vehiclePrivacySettingsService = vehiclePrivacySettingsService ?? throw new ArgumentNullException(nameof(vehiclePrivacySettingsService));
            this.threadHelper = threadHelper;
            this.fcsService = fcsService;

            // Initial values from app feature flags only; OnNavigatingTo later ANDs ignition
            // security with the vehicle's FCS support.
            this.IsIgnitionSecurityEnabled = featureService.IsIgnitionSecurityEnabled();
            this.IsRiderAccessEnabled = featureService.IsRiderAccessEnabled();

            this.IsRideRecordingPlusEnabled = featureService.IsRideRecordingPlusEnabled();

            // Subscribed before any vehicle is known; the handler ignores events for vehicles
            // other than the selected one.
            this.activeAlertStateService.OnLocationAlertsSettingsChanged += ActiveAlertStateService_OnLocationAlertsSettingsChanged;
        }

        /// <summary>
        /// Called when the page is about to be displayed.
        /// </summary>
        /// <param name="parameter">Mandatory navigation parameter</param>
        /// <exception cref="MissingNavParamException">Thrown when vehicle VIN is missing from the nav params</exception>
        public override async Task OnNavigatingTo(object parameter)
        {
            // Set first so the ride tracking assignments below do not trigger posts through
            // OnAutomaticRideTrackingChanged.
            this.initializing = true;

            // The parameter must be INavigationParameters holding RiderId, VehiclePolicy and
            // VehicleVin; a missing one throws MissingNavParamException, and keys read before it
            // are already stored in the fields.
            if (!(parameter is INavigationParameters p))
                throw new MissingNavParamException($"{GetType().Name}: Expected INavigationParameters navigation parameters");

            if (!p.TryGetValue("RiderId", out this.riderId))
                throw new MissingNavParamException("OwnerControlsPageModel: Expected RiderId navigation parameter");
            if (!p.TryGetValue("VehiclePolicy", out this.vehiclePolicy))
                throw new MissingNavParamException("OwnerControlsPageModel: Expected VehiclePolicyContract navigation parameter");
            if (!p.TryGetValue("VehicleVin", out string vehicleVin))
                throw new MissingNavParamException("OwnerControlsPageModel: Expected Vehicle VIN navigation parameter");

            // Requires both the rider access flag and the transfer_ownership permission for this
            // rider; riderId must be a valid ObjectId string or the ObjectId constructor throws.
            IsTransferOwnershipVisible = featureService.IsRiderAccessEnabled() && this.vehiclePolicy.HasPermission(new ObjectId(riderId), "transfer_ownership");

            IsPrivacyVisible = true;
            this.IsVehicleDataAndLocationVisible = true;

            if (this.IsRideRecordingPlusEnabled)
            {
                // ConfigureAwait(true) resumes on the captured context, so the property setters
                // below raise PropertyChanged on that context.
                var settings = await vehicleSettingsService.GetVehicleRideSetting(vehicleVin).ConfigureAwait(true);

                // With no stored settings, both ride tracking flags default to true.
                IsAutomaticRideTracking = settings?.AutomaticRideTracking ?? true;
                IsShowCurrentRideOnMap = settings?.ShowCurrentRideOnMap ?? true;
            }

            var locationAlertFeatureFlagEnabled = false;
            // Every vehicle-specific lookup is skipped when no vehicle is selected, which leaves
            // location alerts and the FCS-based flags false.
            if (SelectedVehicle != null)
            {
                // This per-vehicle result feeds both the settings refresh below and
                // IsLocationAlertsEnabled.
                locationAlertFeatureFlagEnabled = await fcsService.IsFeatureEnabledForVehicle(SelectedVehicle.Vin, "LocationAlerts");

                // The eligibility result is only stored in IsRemoteEnabled.
                IsRemoteEnabled = await connectedVehicleIgnitionSecurityService.IsVehicleRemoteEligible(SelectedVehicle.Vin, "4003");
                IsFcsEnabledIgnitionSecurity = await fcsService.IsFeatureEnabledForModelId(SelectedVehicle.ModelId, "IgnitionSecurity");

                // Both conditions are needed: with the app flag on but FCS support off for the
                // model, ignition security turns off and its row is hidden.
                IsIgnitionSecurityEnabled = IsFcsEnabledIgnitionSecurity && featureService.IsIgnitionSecurityEnabled();

                if (featureService.IsLocationAlertsEnabled() && locationAlertFeatureFlagEnabled)
                {
                    // Security settings and privacy settings are refreshed only when both the app
                    // flag and the vehicle's FCS flag allow location alerts.
                    await connectedVehicleSecuritySettingsService.UpdateAndGetAsync(SelectedVehicle, false);

                    var vehicle = SelectedVehicle;
                    vehicle.PrivacySettings = await vehiclePrivacySettingsService.Get(SelectedVehicle).ConfigureAwait(true);
                }

                // Handlers are attached after the loads above, so those loads do not trigger them;
                // the explicit RaiseVehiclePropertyChanges below covers that.
                SelectedVehicle.PropertyChanged += SelectedVehicle_PropertyChanged;
                if (SelectedVehicle.ConnectedVehicleData != null)
                {
                    // Subscribes only when connected data exists at this moment.
                    SelectedVehicle.ConnectedVehicleData.PropertyChanged += ConnectedVehicleData_PropertyChanged;
                }
            }

            // Requires the app flag, the vehicle's FCS flag and location alert permission in the
            // security settings; any one missing hides location alerts.
            IsLocationAlertsEnabled = featureService.IsLocationAlertsEnabled() && locationAlertFeatureFlagEnabled && VehicleSecuritySettings?.HasLocationAlertPermissions == true;
            // One explicit refresh, because the security, privacy and ignition values were loaded
            // before the change handlers were attached.
            RaiseVehiclePropertyChanges();

            // The base handler runs only after all loading finishes, and the initializing flag is
            // cleared after it.
            await base.OnNavigatingTo(parameter);

            this.initializing = false;
        }

        /// <summary>
        /// Called when navigating back to this page. Refreshes the ignition security state if requested.
        /// </summary>
        /// <param name="parameter">Mandatory navigation parameter</param>
        public override async Task OnNavigatingBackTo(object parameter)
        {
            // Reacts only when the back-navigation parameters contain the UpdateIgnitionSecurity
            // key; the key's value is not read.
            if (parameter is INavigationParameters p && p.ContainsKey("UpdateIgnitionSecurity"))
            {
                if (SelectedVehicle?.ConnectedVehicleData is object &&
                    IsIgnitionSecurityEnabled && IsFcsEnabledIgnitionSecurity)
                {
                    // Re-notifies instead of fetching again; the computed getters re-read the
                    // vehicle's current connected data.
                    RaiseVehiclePropertyChanges();
                }
            }

            await base.OnNavigatingBackTo(parameter);
        }

        /// <summary>
        /// Displays the ignition security page for the selected vehicle
        /// </summary>
        public async void ShowIgnitionSecurityAsync()
        {
            if (showDebugInfo)
                Debug.WriteLine($"IgnitionSecurity: {VehicleIgnitionSecurityStatus?.VIN} {VehicleIgnitionSecurityStatus?.Status}");

            // Passes the status computed at call time, which is null when ignition security is
            // disabled or no status is loaded.
            await activeAlertStateService.ShowIgnitionSecurity(SelectedVehicle, VehicleIgnitionSecurityStatus);
        }

        /// <summary>
        /// Async void, started from the ride tracking setters without being awaited; failures are
        /// caught here because nothing else observes them.
        /// </summary>
        private async void OnAutomaticRideTrackingChanged()
        {
            // Posts only after initialization and outside a sync from Vehicle.VehicleSettings.
            if (!this.initializing &&
                this.ShouldUpdateVehicleRideSettings)
            {
                try
                {
                    await UpdateVehicleRideSettingsAsync(SelectedVehicle?.Vin).ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    // Blocks posts while the error alert is open; the properties keep their new
                    // values, they are not rolled back.
                    this.initializing = true;
                    this.Log().Error(ex, "Failed to update ride settings");
                    await DisplayAlert(StringResources.GenericErrorTitle, StringResources.VehicleSettingsError, positiveButton: "Ok", ex: ex).ConfigureAwait(true);
                    this.initializing = false;
                }
            }
        }

        /// <summary>
        /// A null or empty VIN, such as when no vehicle is selected, posts nothing.
        /// </summary>
        private async Task UpdateVehicleRideSettingsAsync(string vehicleVin)
        {
            if (string.IsNullOrEmpty(vehicleVin))
            {
                return;
            }

            // Always sends both flags, so the service receives the full current ride tracking
            // state.
            var settings = new VehicleSettings
            {
                Vin = vehicleVin,
                AutomaticRideTracking = this.IsAutomaticRideTracking,
                ShowCurrentRideOnMap = this.IsShowCurrentRideOnMap
            };

            await this.vehicleSettingsService.Post(vehicleVin, settings).ConfigureAwait(true);
        }

        private async Task NavigateToVehicleDataLocationPageAsync()
        {
            // Loading is shown before navigation and hidden on both the success and failure paths.
            userDialogs.ShowLoading(StringResources.LoadingWithDots);

            INavigationResult result;

            // The rider access flag picks the target page: vehicle data and location when on, ride
            // command activation when off.
            if (featureService.IsRiderAccessEnabled())
            {
                result = await navigationService.NavigateTo<VehicleDataLocationPageModel>().ConfigureAwait(true);
            }
            else
            {
                result = await navigationService.NavigateTo<RideCommandPlusActivationPageModel>().ConfigureAwait(true);
            }

            if (!result.Success)
            {
                // Hidden before the error is handled so the loading overlay is gone while the
                // error is shown.
                userDialogs.HideLoading();
                await HandleNavigationError(ex: result.Exception).ConfigureAwait(true);
                return;
            }

            userDialogs.HideLoading();
        }

        private async Task NavigateToPrivacyPageAsync()
        {
            // Tags an analytics event before navigating.
            App.Localytics.TagEvent(AnalyticsEventTags.OwnerControls.PrivacyTapped);

            try
            {
                // Inside the try so the finally block hides loading on every path, including
                // exceptions thrown by navigation itself.
                userDialogs.ShowLoading(StringResources.LoadingWithDots);

                // Forwards the same policy and rider id this page received.
                var result = await this.navigationService.NavigateTo<PrivacyPageModel>(
                    new NavigationParameters
                    {
                        { "VehiclePolicy", this.vehiclePolicy },
                        { "RiderId", this.riderId }
                    }
                    ).ConfigureAwait(true);

                if (!result.Success)
                {
                    userDialogs.HideLoading();
                    this.Log().Error(result.Exception, $"Failed to navigate to privacy page from owner controls page. rider:{this.riderId} vehiclePolicy:{vehiclePolicy}");
                    await HandleNavigationError(ex: result.Exception).ConfigureAwait(true);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Catches exceptions thrown by the navigation call, as opposed to a failed result
                // returned by it.
                this.Log().Error(ex, $"Failed to navigate to privacy page from owner controls page. rider:{this.riderId} vehiclePolicy:{vehiclePolicy}");
                await HandleNavigationError(ex: ex).ConfigureAwait(true);
            }
            finally
            {
                userDialogs.HideLoading();
            }
        }

        private async Task NavigateToTransferOwnershipPageAsync()
        {
            // Tags an analytics event, then follows the same show, navigate and hide pattern as
            // the other navigation methods.
            App.Localytics.TagEvent(AnalyticsEventTags.OwnerControls.ManageOwnershipTapped);

            userDialogs.ShowLoading(StringResources.LoadingWithDots);

            var result = await navigationService.NavigateTo<TransferOwnershipPageModel>().ConfigureAwait(true);

            if (!result.Success)
            {
                userDialogs.HideLoading();
                await HandleNavigationError(ex: result.Exception).ConfigureAwait(true);
                return;
            }

            userDialogs.HideLoading();
        }

        private async Task NavigateToPinRecoveryPageAsync()
        {
            // Tags the pin recovery analytics event before navigating.
            App.Localytics.TagEvent(AnalyticsEventTags.IgnitionSecurity.IgnitionSecurityPinRecovery);

            userDialogs.ShowLoading(StringResources.LoadingWithDots);

            var result = await navigationService.NavigateTo<IgnitionSecurityRecoverPinPageModel>().ConfigureAwait(true);

            if (!result.Success)
            {
                userDialogs.HideLoading();
                await HandleNavigationError(ex: result.Exception).ConfigureAwait(true);
                return;
            }

            userDialogs.HideLoading();
        }

        private async Task OnBackAsync()
        {
            // When transfer ownership is visible, back goes one page; otherwise it returns
            // directly to the garage home page.
            if (IsTransferOwnershipVisible)
            {
                await navigationService.GoBack().ConfigureAwait(true);
            }
            else
            {
                await navigationService.GoBackTo<GarageHomePageModel>();
            }
        }

        /// <summary>
        /// Goes through the setter, so the change reaches the alert state service and raises
        /// notifications.
        /// </summary>
        private void OnUpdateShouldSendBumpAlerts() => ShouldSendBumpAlerts = !ShouldSendBumpAlerts;

        /// <summary>
        /// Flips only the show-on-map flag; its setter posts both ride settings.
        /// </summary>
        private void OnUpdateRideTrackingPreference() => IsShowCurrentRideOnMap = !IsShowCurrentRideOnMap;

        private void ActiveAlertStateService_OnLocationAlertsSettingsChanged(object sender, Vehicle vehicle)
        {
            // Ignores alerts for other vehicles by comparing VINs.
            if (vehicle.Vin != SelectedVehicle?.Vin) return;

            // The refresh is queued through the thread helper instead of being raised directly in
            // the event handler.
            this.threadHelper.BeginInvoke(() => RaiseVehiclePropertyChanges());
        }

        private void SelectedVehicle_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A new privacy settings object affects IsLocationServiceDisabled, so all computed
            // vehicle properties are re-raised.
            if (e.PropertyName == nameof(Vehicle.PrivacySettings))
            {
                RaiseVehiclePropertyChanges();
            }

            if (e.PropertyName == nameof(Vehicle.VehicleSettings) && IsRideRecordingPlusEnabled)
            {
                // Turned off so the setters below still notify but do not post the synced values
                // back.
                this.ShouldUpdateVehicleRideSettings = false;

                // A missing VehicleSettings reads as false here, unlike OnNavigatingTo, where
                // missing settings default both flags to true.
                this.IsAutomaticRideTracking = SelectedVehicle?.VehicleSettings?.AutomaticRideTracking == true;
                this.IsShowCurrentRideOnMap = SelectedVehicle?.VehicleSettings?.ShowCurrentRideOnMap == true;

                // Restored once both values are copied, so later user changes post again.
                this.ShouldUpdateVehicleRideSettings = true;
            }
        }

        private void ConnectedVehicleData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only replacement of security settings or ignition status triggers a refresh; other
            // connected data changes are ignored.
            if (e.PropertyName == nameof(ConnectedVehicleData.SecuritySettings) ||
                e.PropertyName == nameof(ConnectedVehicleData.IgnitionSecurityStatus))
            {
                RaiseVehiclePropertyChanges();
            }
        }

        /// <summary>
        /// Re-raises every property computed from the vehicle's data, plus IsLocationAlertsEnabled,
        /// so bindings read current values.
        /// </summary>
        private void RaiseVehiclePropertyChanges()
        {
            RaisePropertyChanged(nameof(ShouldSendLocationAlerts));
            RaisePropertyChanged(nameof(ShouldSendBumpAlerts));
            RaisePropertyChanged(nameof(HasPendingLocationAlertSettings));
            RaisePropertyChanged(nameof(IsLocationServiceDisabled));
            RaisePropertyChanged(nameof(IsLocationAlertsEnabled));
            RaisePropertyChanged(nameof(VehicleIgnitionSecurityStatus));
            RaisePropertyChanged(nameof(IsIgnitionSecurityVisible));
        }
    }
}
