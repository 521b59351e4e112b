/*
 * Keeps the app's view of connected-vehicle active alerts and the location-alert security toggle,
 * and exposes them to the UI as bindable properties, events and commands. The constructor stores
 * its services and applies the current garage selection. When location alerts are enabled, it
 * fills ActiveAlerts from the selected vehicle's connected data. It then subscribes to garage,
 * role, connectivity and network-message events that keep this state current. Setters raise change
 * notifications only on real changes, and derived values such as AreLocationAlertsSupported and
 * OtherVehiclesWithActiveAlerts are recomputed on each read. Toggling location alerts is
 * serialized through settingsChangeMutex and refused while the vehicle is processing a security
 * change or ignoring summary data.
 */
using Splat;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services.ConnectedVehicle;
using DalleVik.Portable.WorkPoller;
using RoleService.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DalleVik.Portable.Services
{

    /// <summary>
    /// This handles the "pending" state handling different than the rest of Services.  It needs to say "turning off".  Handle any needed cache overwrite/cache inject pieces here.
    /// Also, this works as the data pass through between Api and ConnectedVehicleData
    /// </summary>    
    public partial class ActiveAlertStateService : BindableBase, IActiveAlertStateService, IConnectedVehicleSummaryDataHandler, IEnableLogger
    {
        public const String IgnitionSecurityScaledProviderKey = "IgnitionSecurityScaledProviderKey";
        #region Fields        

        /// <summary>
        /// Snapshot of the garage selection, taken in the constructor after the selection handler
        /// has already run for the same member.
        /// </summary>
        protected IGarageable selectedGarageMember;
        /// <summary>
        /// Lower-cased notification type names that count as active alerts. Any lookup against this
        /// list has to use lower-cased text, because default string equality is case-sensitive.
        /// </summary>
        protected IList<String> knownActiveAlertNotificationTypes = new List<String>
        {
            NotificationTypeEnum.GeofenceBreach.ToString().ToLower(),
            NotificationTypeEnum.BumpAlert.ToString().ToLower(),
            NotificationTypeEnum.SecuritySettingChangePending.ToString().ToLower(),
            NotificationTypeEnum.IgnitionSecurityUpdated.ToString().ToLower(),
            NotificationTypeEnum.EvLowBattery.ToString().ToLower(),
            NotificationTypeEnum.EvVeryLowBattery.ToString().ToLower(),
            NotificationTypeEnum.EvCriticalLowBattery.ToString().ToLower()
        };
        /// <summary>
        /// Lower-cased subset for secured-location alerts. It shares GeofenceBreach, BumpAlert and
        /// SecuritySettingChangePending with the list above and adds LocationStatusAlert.
        /// </summary>
        protected IList<String> knownSecuredLocationAlertNotificationTypes = new List<String>
        {
            NotificationTypeEnum.GeofenceBreach.ToString().ToLower(),
            NotificationTypeEnum.BumpAlert.ToString().ToLower(),
            NotificationTypeEnum.SecuritySettingChangePending.ToString().ToLower(),
            NotificationTypeEnum.LocationStatusAlert.ToString().ToLower()
        };
        /// <summary>
        /// Unlike the two lists above, these names keep the enum's own casing, so a lookup here
        /// must not lower-case its value first.
        /// </summary>
        protected IList<String> knownRemoteWakeTypes = new List<String>
        {
            NotificationTypeEnum.RemoteWakeIsLimited.ToString(),
            NotificationTypeEnum.RemoteWakeIsProcessing.ToString(),
            NotificationTypeEnum.RemoteWakePreventedByBattery.ToString(),
            NotificationTypeEnum.RemoteWakePreventedByTooManyRequests.ToString(),
            NotificationTypeEnum.RemoteWakeFailed.ToString(),
            NotificationTypeEnum.RemoteWakePreventedByConnection.ToString()
        };
        protected Boolean hasInitialized;

        /// <summary>
        /// Alerts filled in the constructor, grouped by SKU vehicle in garage order; within each
        /// group they are ordered by priority and then by newest creation date.
        /// </summary>
        protected List<ConnectedVehicleActiveAlert> currentSkuActiveAlert = new List<ConnectedVehicleActiveAlert>();
        protected List<String> vehiclesProcessingSecuritySettingChange = new List<String>();
        protected Dictionary<String, WorkPollScaledProvider> ignitionSecurityScaledProviders = new Dictionary<String, WorkPollScaledProvider>();
        protected List<ConnectedVehicleActiveAlert> dismissedAlerts = new List<ConnectedVehicleActiveAlert>();
        /// <summary>
        /// Alerts match when Vin and NotificationType are equal ignoring case and CreationDate is
        /// exactly equal. The hash delegate calls the alert's own GetHashCode.
        /// </summary>
        protected IEqualityComparer<ConnectedVehicleActiveAlert> activeAlertEqualityComparer = new DelegateEqualityComparer<ConnectedVehicleActiveAlert>(
            (a, b) =>
            {
                // Two nulls count as the same alert.
                if (a == null && b == null)
                {
                    return true;
                }
                if ((a == null && b != null) || (a != null && b == null))
                {
                    return false;
                }
                // An alert missing its Vin, its type or its creation date never equals anything,
                // not even the same instance.
                if (a.Vin == null || b.Vin == null || a.NotificationType == null || b.NotificationType == null || !a.CreationDate.HasValue || !b.CreationDate.HasValue)
                {
                    return false;
                }
                // Example: Vin "abc" with type "BumpAlert" equals Vin "ABC" with type "bumpalert"
                // when both CreationDate values hold the same moment.
                return a.Vin.Equals(b.Vin, StringComparison.InvariantCultureIgnoreCase)
                    && a.NotificationType.Equals(b.NotificationType, StringComparison.InvariantCultureIgnoreCase)
                    && a.CreationDate.Equals(b.CreationDate);
            },
            g => g.GetHashCode());
        /// <summary>
        /// Two null locations are equal, null never equals a location, and otherwise the location's
        /// own Equals decides.
        /// </summary>
        protected IEqualityComparer<ConnectedVehicleLocation> locationComparer = new DelegateEqualityComparer<ConnectedVehicleLocation>(
            (a, b) =>
            {
                if (a == null && b == null)
                {
                    return true;
                }
                if ((a == null && b != null) || (a != null && b == null))
                {
                    return false;
                }
                return !ReferenceEquals(a, null) && a.Equals(b);
            },
            g => g.GetHashCode());
        /// <summary>
        /// Returns the position a new location would take in a list sorted newest first by Time, so
        /// callers can insert it and keep that order.
        /// </summary>
        protected Func<IEnumerable<ConnectedVehicleLocation>, ConnectedVehicleLocation, Int32> locationFindIndexForInsert = (locationList, location) =>
        {
            var index = 0;
            try
            {
                // ToList makes a new list, so adding the candidate here leaves the caller's
                // sequence unchanged.
                var list = locationList.ToList();
                list.Add(location);
                // Example: existing times 10, 8 and 5 with an incoming 7 sort to 10, 8, 7, 5,
                // which gives index 2.
                index = list.OrderByDescending(a => a.Time).ToList().IndexOf(location);
            }
            catch (Exception ex)
            {
                // If sorting or lookup throws, the index falls back to the current count, which
                // places the location at the end.
                System.Console.WriteLine($"ERROR: Failed to find index of incoming class.  Defaulting to 'last'.  {ex}");
                index = locationList.Count();
            }
            return index;
        };

        private readonly IGarageService garageService;
        private readonly IConnectedVehicleService connectedVehicleService;
        private readonly IConnectedVehicleActiveAlertService connectedVehicleActiveAlertService;
        private readonly IConnectedVehicleSecuritySettingsService connectedVehicleSecuritySettingsService;
        private readonly IConnectedVehicleDeviceManagementService connectedVehicleDeviceManagementService;
        private readonly IConnectedVehicleRemoteOperationsServiceClient remoteOperationsServiceClient;
        private readonly IMainMapController mapController;
        private readonly IFeatureService featureService;
        private readonly IRolesService rolesService;
        private readonly IAuthStateService authStateService;
        private readonly INetworkConnectivityService networkConnectivityService;
        private readonly IEventHub eventHub;
        private readonly IWorkPoller workPoller;
        private readonly INavigationService navigationService;
        private readonly IUserDialogs dialogService;
        private readonly IThreadInvocationHelper threadHelper;
        private readonly IXamarinEssentialsService xamarinEssentialsService;
        /// <summary>
        /// Holds the token from the NetworkChangedMessage subscription. It is null until the
        /// constructor subscribes.
        /// </summary>
        private Object networkChangedMessageToken;
        private SafeMutex connectedVehiclesMutex = new SafeMutex();
        private SafeMutex settingsChangeMutex = new SafeMutex();
        private SafeMutex pollerMutex = new SafeMutex();

        private ICommand dismissActiveAlertCommand;
        private ICommand activeAlertTappedCommand;

        /// <summary>
        /// Starts empty rather than null, so string comparisons against it need no null check.
        /// </summary>
        private String lastSecuritySettingsLocationAlertsValue = String.Empty;
        private Tuple<String, Guid> lastPendingModalShownForVin;
        private Guid ignitionSecurityPendingModalPageInstanceId;
        private Boolean showDebugInfo;
        #endregion

        #region Properties
        /// <summary>
        /// This setter and the ones below skip equal values, so bindings only see a PropertyChanged
        /// event when the value actually changes.
        /// </summary>
        private Boolean _isStatusFromPending;
        protected Boolean IsStatusFromPending
        {
            get { return _isStatusFromPending; }

            set
            {
                if (_isStatusFromPending == value)
                {
                    return;
                }
                _isStatusFromPending = value;
                RaisePropertyChanged();
            }
        }

        
        private NotificationTypeEnum? _activeAlertNotificationType = null;
        public NotificationTypeEnum? ActiveAlertNotificationType 
        {
            get { return _activeAlertNotificationType; }

            protected set
            {
                if (_activeAlertNotificationType == value)
                {
                    return;
                }
                _activeAlertNotificationType = value;
                RaisePropertyChanged();
            }
        }

        private String _activeAlertNotificationText;
        public String ActiveAlertNotificationText 
        {
            get { return _activeAlertNotificationText; }

            protected set
            {
                if (_activeAlertNotificationText == value)
                {
                    return;
                }
                _activeAlertNotificationText = value;
                RaisePropertyChanged();
            }
        }

        private Boolean _isActiveAlertDismissable;
        public Boolean IsActiveAlertDismissable 
        {
            get { return _isActiveAlertDismissable; }

            protected set
            {
                if (_isActiveAlertDismissable == value)
                {
                    return;
                }
                _isActiveAlertDismissable = value;
                RaisePropertyChanged();
            }
        }

        private Boolean _isActiveAlertTappable;
        public Boolean IsActiveAlertTappable
        {
            get { return _isActiveAlertTappable; }

            protected set
            {
                if (_isActiveAlertTappable == value)
                {
                    return;
                }
                _isActiveAlertTappable = value;
                RaisePropertyChanged();
            }
        }

        private Boolean _isIgnitionSecurityScaleProviderRegistered;
        public Boolean IsIgnitionSecurityScaleProviderRegistered
        {
            get { return _isIgnitionSecurityScaleProviderRegistered; }

            protected set
            {
                if (_isIgnitionSecurityScaleProviderRegistered == value)
                {
                    return;
                }
                _isIgnitionSecurityScaleProviderRegistered = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Defaults to the no-data-signal resource text until something sets a different message.
        /// </summary>
        private String _poorConnectivityMessage = StringResources.NetworkInfoDrawerViewNoDataSignal;
        public String PoorConnectivityMessage 
        {
            get { return _poorConnectivityMessage; }

            set
            {
                if (_poorConnectivityMessage == value)
                {
                    return;
                }
                _poorConnectivityMessage = value;
                RaisePropertyChanged();
            }
        }


        /// <summary>
        /// Vehicles for which location alerts are shown. The constructor adds the selected vehicle
        /// here when it has active alerts.
        /// </summary>
        private ObservableCollectionEx<Vehicle> _connectedVehiclesWithLocationAlertsEnabled = new ObservableCollectionEx<Vehicle>();
        public ObservableCollectionEx<Vehicle> ConnectedVehiclesWithLocationAlertsEnabled
        {
            get { return _connectedVehiclesWithLocationAlertsEnabled; }

            protected set
            {
                if (_connectedVehiclesWithLocationAlertsEnabled == value)
                {
                    return;
                }
                // AreLocationAlertsSupported is derived from this collection, so replacing the
                // collection also announces that property. Adding items to the existing collection
                // does not go through this setter and raises neither change.
                _connectedVehiclesWithLocationAlertsEnabled = value;
                RaisePropertyChanged("AreLocationAlertsSupported");
                RaisePropertyChanged(nameof(ConnectedVehiclesWithLocationAlertsEnabled));
            }
        }

        /// <summary>
        /// True only when the location-alerts feature flag is on and at least one vehicle is in
        /// ConnectedVehiclesWithLocationAlertsEnabled. It is evaluated on every read.
        /// </summary>
        public Boolean AreLocationAlertsSupported
        {
            get { return featureService.IsLocationAlertsEnabled() && ConnectedVehiclesWithLocationAlertsEnabled.Any(); }
        }

        private ObservableCollectionEx<ConnectedVehicleActiveAlert> _activeAlerts = new ObservableCollectionEx<ConnectedVehicleActiveAlert>();
        public ObservableCollectionEx<ConnectedVehicleActiveAlert> ActiveAlerts
        {
            get { return _activeAlerts; }

            protected set
            {
                if (_activeAlerts == value)
                {
                    return;
                }
                _activeAlerts = value;
                // OtherVehiclesWithActiveAlerts is computed from the alerts, so it is announced
                // whenever the collection is replaced.
                RaisePropertyChanged(nameof(OtherVehiclesWithActiveAlerts));
                RaisePropertyChanged(nameof(ActiveAlerts));
            }
        }

        private ConnectedVehicleActiveAlert _currentActiveAlert;
        public ConnectedVehicleActiveAlert CurrentActiveAlert
        {
            get { return _currentActiveAlert; }

            protected set
            {
                if (Equals(_currentActiveAlert, value))
                {
                    return;
                }
                _currentActiveAlert = value;
                RaisePropertyChanged();
            }
        }

        private ConnectedVehicleActiveAlert _selectedVehicleActiveAlert;
        public ConnectedVehicleActiveAlert SelectedVehicleActiveAlert
        {
            get { return _selectedVehicleActiveAlert; }

            protected set
            {
                if (Equals(_selectedVehicleActiveAlert, value))
                {
                    return;
                }
                _selectedVehicleActiveAlert = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Not cached: GetOtherVehiclesWithActiveAlerts runs on every get.
        /// </summary>
        public IEnumerable<ConnectedVehicleActiveAlert> OtherVehiclesWithActiveAlerts
        {
            get { return GetOtherVehiclesWithActiveAlerts(); }
        }


        public Int32 ConnectedVehicleSummaryDataOrderOfOperations
        {
            get { return 100; }
        }

        public ICommand DismissActiveAlertCommand
        {
            get
            {
                // Created on first access and reused afterwards. It does nothing when no alert is
                // current. A Boolean parameter is passed on as the user-initiated flag; null or
                // any other type counts as not user-initiated.
                return dismissActiveAlertCommand ?? (dismissActiveAlertCommand = new CommandEx(async parameter =>
                {
                    if (CurrentActiveAlert != null)
                    {
                        if (parameter is Boolean isUserInitiated)
                        {
                            await DismissActiveAlert(CurrentActiveAlert, isUserInitiated);
                        }
                        else
                        {
                            await DismissActiveAlert(CurrentActiveAlert, false);
                        }
                    }
                }));
            }
        }

        public ICommand ActiveAlertTappedCommand
        {
            get
            {
                // Lazily built like the dismiss command. It runs the current alert's action
                // instead, with the same rule for reading the user-initiated flag from the
                // parameter.
                return activeAlertTappedCommand ?? (activeAlertTappedCommand = new CommandEx(async parameter =>
                {
                    if (CurrentActiveAlert != null)
                    {
                        if (parameter is Boolean isUserInitiated)
                        {
                            await ExecuteActiveAlertAction(CurrentActiveAlert, isUserInitiated);
                        }
                        else
                        {
                            await ExecuteActiveAlertAction(CurrentActiveAlert, false);
                        }
                    }
                }));
            }
        }
        #endregion

        #region Events
        public event EventHandler<IEnumerable<ConnectedVehicleActiveAlert>> OnActiveAlertsUpdated;
        public event EventHandler<ConnectedVehicleActiveAlert> OnSelectedVehicleActiveAlertUpdated;
        public event EventHandler<Vehicle> OnLocationAlertsSettingsChanged;
        /// <summary>
        /// ToggleLocationAlerts raises this with false, before taking its lock, whenever the
        /// requested state is On.
        /// </summary>
        public event EventHandler<Boolean> OnVehicleSecuritySettingsStatusApplied;
        #endregion

        /// <summary>
        /// Takes every collaborator by injection. The order of the steps below matters for which
        /// state is already in place when event handlers start firing.
        /// </summary>
        public ActiveAlertStateService(IGarageService garageService,
            IConnectedVehicleService connectedVehicleService,
            IConnectedVehicleActiveAlertService connectedVehicleActiveAlertService,
            IConnectedVehicleSecuritySettingsService connectedVehicleSecuritySettingsService,
            IConnectedVehicleDeviceManagementService connectedVehicleDeviceManagementService,
            IConnectedVehicleRemoteOperationsServiceClient remoteOperationsServiceClient,
            IMainMapController mapController,
            IFeatureService featureService,
            IRolesService rolesService,
            IAuthStateService authStateService,
            INetworkConnectivityService networkConnectivityService,
            IEventHub eventHub,
            IWorkPoller workPoller,
            INavigationService navigationService,
            IUserDialogs dialogService,
            IThreadInvocationHelper threadHelper,
            IXamarinEssentialsService xamarinEssentialsService)
        {
            this.garageService = garageService;
            this.connectedVehicleService = connectedVehicleService;
            this.connectedVehicleActiveAlertService = connectedVehicleActiveAlertService;
            this.connectedVehicleSecuritySettingsService = connectedVehicleSecuritySettingsService;
            this.connectedVehicleDeviceManagementService = connectedVehicleDeviceManagementService;
            this.remoteOperationsServiceClient = remoteOperationsServiceClient;
            this.mapController = mapController;
            this.featureService = featureService;
            this.rolesService = rolesService;
            this.authStateService = authStateService;
            this.networkConnectivityService = networkConnectivityService;
            this.eventHub = eventHub;
            this.workPoller = workPoller;
            this.navigationService = navigationService;
            this.dialogService = dialogService;
            this.threadHelper = threadHelper;

            // Runs the selection handler directly for a member that was already selected, because
            // the subscription made further down only catches later changes. At this point
            // xamarinEssentialsService is still unassigned.
            if (garageService.SelectedGarageMember != null)
            {
                GarageService_OnSelectedGarageMemberChanged(this, garageService.SelectedGarageMember);
            }

            this.xamarinEssentialsService = xamarinEssentialsService;
            selectedGarageMember = garageService.SelectedGarageMember;

            // This is the only path that seeds alerts here. It needs the feature flag, a selected
            // Vehicle, and at least one entry in that vehicle's ActiveAlerts; a null
            // ConnectedVehicleData or a null ActiveAlerts list makes the test false.
            if (featureService.IsLocationAlertsEnabled()
                && selectedGarageMember is Vehicle vehicle
                && vehicle.ConnectedVehicleData?.ActiveAlerts?.Any() == true)
            {
                // Only SKU members that are Vehicles with ConnectedDataProperties take part in the
                // grouping.
                var skuVehicles = this.garageService.SkuGarageMembers
                    .OfType<Vehicle>()
                    .Where(a => a.ConnectedDataProperties != null)
                    .ToList();

                foreach (var skuVehicle in skuVehicles)
                {
                    // Each SKU vehicle takes, from the selected vehicle's alert list, the alerts
                    // whose Vin matches exactly (case-sensitive ==). Example: two SKU vehicles A
                    // and B give all of A's alerts first, sorted by priority and newest first,
                    // then all of B's.
                    currentSkuActiveAlert.AddRange(vehicle.ConnectedVehicleData.ActiveAlerts
                        .OrderBy(a => a.Priority)
                        .ThenByDescending(a => a.CreationDate)
                        .Where(a => a.Vin == skuVehicle.Vin)
                        .ToList());
                }

                ConnectedVehiclesWithLocationAlertsEnabled.Add(vehicle);
                // The alerts are copied into the bindable collection only after
                // currentSkuActiveAlert is complete, so the UI receives them in the grouped order.
                ActiveAlerts.AddRange(currentSkuActiveAlert);
                // Picks which of the seeded alerts to show first; the null and two false arguments
                // are passed through to DisplayNextActiveAlert unchanged.
                DisplayNextActiveAlert(null, false, false);
            }
            else
            {
                // With no alerts to show, the banner text is taken from the current
                // internet-access state instead.
                SetActiveAlertNotificationText(this.networkConnectivityService.InternetAccess);
            }

            // Handlers are attached after the initial state is built. Events raised while the
            // constructor is still running earlier steps are therefore not seen.
            this.garageService.OnSelectedGarageMemberChanged += GarageService_OnSelectedGarageMemberChanged;
            this.garageService.OnGarageMembersChanged += GarageService_OnGarageMembersChanged;
            this.rolesService.OnVehiclePolicyUpdated += RolesService_OnVehiclePolicyUpdated;
            this.networkConnectivityService.InternetAccessChanged += NetworkConnectivityService_InternetAccessChanged;

            // The token is always null in a fresh instance, so this subscription is made once per
            // construction. Each NetworkChangedMessage then refreshes the banner text from its
            // NewAccess value.
            if (networkChangedMessageToken == null)
            {
                networkChangedMessageToken = eventHub.SubscribeOnUiThread<NetworkChangedMessage>(msg =>
                {
                    SetActiveAlertNotificationText(msg.NewAccess);
                });
            }
        }

        /// <summary>
        /// Reports whether the location-alert toggle may be used for a vin. A null or empty vin
        /// gives false. Otherwise it gives false while a security setting change is being processed
        /// or while the settings service is ignoring summary data for that vin.
        /// </summary>
        public Boolean IsAlertToggleEnabled(String vin)
        {            
            if(String.IsNullOrEmpty(vin))
            {
                return false;
            }

            var isToggleEnabled = true;
            try
            {
                var isWaitingForPendingData = this.IsVehicleProcessingSecuritySettingChange(vin);

                var isIgnoreSummaryDataSet = this.connectedVehicleSecuritySettingsService.IsVehicleIgnoringSummaryData(vin);
                if (isWaitingForPendingData || isIgnoreSummaryDataSet)
                {
                    isToggleEnabled = false;
                }
            }
            catch (SafeMutexDeadlockException deadlock)
            {
                this.Log().Warn(deadlock, "[SafeMutex] Deadlock encountered attempting to check location security poll; returning false.");
                isToggleEnabled = false;
            }
            catch (Exception ex)
            {
                // Any other failure is logged as an error and also disables the toggle, so callers
                // always receive a Boolean.
                this.Log().Error(ex, "Failed to get IsAlertToggledEnabled setting.");
                isToggleEnabled = false;
            }

            return isToggleEnabled;
        }

        /// <summary>
        /// Flips the location-alert state for a vehicle and returns whatever
        /// ApplyNewLocationAlertStateValue returns. It returns false when the member is not a
        /// Vehicle, has no security settings, the toggle is disabled, or a pending On setting is
        /// being confirmed.
        /// </summary>
        public async Task<Boolean> ToggleLocationAlerts(IGarageable garageMember)
        {
            Boolean result = false;            
            if (!(garageMember is Vehicle vehicle))
            {
                return result;
            }
            VehicleSecuritySettings securitySettings = vehicle.ConnectedVehicleData?.SecuritySettings;
            if (securitySettings == null)
            {
                return result;
            }

            // Only a current value of Off (ignoring case) becomes On; any other value, including
            // On, becomes Off.
            VehicleSecurityStateValue newToggleValue = securitySettings.LocationAlertState.IsEqualTo(VehicleSecurityStateValue.Off, StringComparison.InvariantCultureIgnoreCase) ? VehicleSecurityStateValue.On : VehicleSecurityStateValue.Off;
            if (newToggleValue == VehicleSecurityStateValue.On)
            {
                // Only send the event if the user is trying to turn it on.  
                OnVehicleSecuritySettingsStatusApplied?.Invoke(this, false);
            }

            // Records whether WaitAsync actually took the lock, so the finally block releases only
            // a lock this call holds.
            Boolean isLocked = false;
            try
            {
                // Serializes toggles through settingsChangeMutex so that two taps cannot both read
                // the same state and send conflicting values.
                isLocked = await this.settingsChangeMutex.WaitAsync();
                var isSettingPending = securitySettings?.HasPendingSettingChange ?? false;
                var settingsValue = securitySettings?.LocationAlertState;

                // This check runs after the event above, so a disabled toggle still leaves a false
                // status event raised for an On request.
                if (!IsAlertToggleEnabled(vehicle?.Vin))
                {
                    System.Console.WriteLine("[ActiveAlerts] Alert toggle is currently disabled, awaiting response from delay.");
                    return result;
                }

                // With a pending change whose current value is On, the call stops after the
                // optional confirmation dialog. With a pending change whose value is anything
                // else, it falls through and applies the new value, for example Off pending
                // becomes On.
                if (isSettingPending == true)
                {
                    // If pending setting change shown - they are about to acknowledge it.  Let it do its thing
                    var shouldContinue = false;

                    if (settingsValue.IsEqualTo(VehicleSecurityStateValue.On, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Only do the verbose notOn dialog - the notOff is the second step.
                        if (!IsVehicleProcessingSecuritySettingChange(vehicle?.Vin))
                        {
                            // The dialog is awaited while the lock is held, so further toggle
                            // calls wait until the user has answered it.
                            await ShowPendingOnDialogToConfirmSetting(vehicle);
                        }
                    }
                    else
                    {
                        shouldContinue = true;
                    }
                    
                    // In every On case, shouldContinue is still false here, so those paths return
                    // false without applying anything.
                    if (!shouldContinue)
                    {
                        return result;
                    }

                }

                // Reached when nothing is pending, or when a pending value other than On allows
                // the change.
                result = await ApplyNewLocationAlertStateValue(vehicle, newToggleValue);
            }
            catch (SafeMutexDeadlockException deadlock)
            {
                // A deadlock while waiting for the lock is logged, and the method returns false.
                this.Log().Warn(deadlock, "[SafeMutex] Deadlock encounter toggling location alerts; exiting this thread.");
            }
            finally
            {
                // The release sits in finally so it also runs on the early returns taken inside
                // the try.
                if (isLocked) { this.settingsChangeMutex.Release(); }
            }

            return result;
        }

    }
}
