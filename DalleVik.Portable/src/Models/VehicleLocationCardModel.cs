/*
 * A home-page card that shows where the selected garage vehicle is, the state of its location
 * alerts, and a remote-wake action. The constructor subscribes to garage, alert, role and
 * group-ride events. Most of those handlers switch to the main thread, re-sync the card's vehicle
 * through SetSelectedGarageMemberAsync when it differs from the garage's selection, and then raise
 * the whole set of alert-related properties. Nearly every display property is computed on read
 * from the selected vehicle, its ConnectedVehicleData and its security settings, so any setter
 * that changes an input must raise the properties that depend on it. locatingMutex serializes
 * vehicle swaps with the locating-flag update, and vehicleChangesMutex serializes alert toggles.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.ConnectedVehicle.RemoteOperations;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.ConnectedVehicle;
using DalleVik.Portable.Services.GroupRide;
using RoleService.Contracts;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.Models
{
    /// <summary>
    /// The page reads IsVisible and OrderIndex to show and place this card. Both are recomputed by
    /// UpdateCardVisibilityAndOrderIndexProperties whenever alert state, permissions or privacy
    /// settings change.
    /// </summary>
    public class VehicleLocationCardModel : BindableBase, IHomePageCard, IInitializeAsync, IEnableLogger
    {
        /// <summary>
        /// The constructor injects all services once. Four of them (garage, active alert state,
        /// roles and group-ride devices) also raise the events this card subscribes to.
        /// </summary>
        private readonly IGarageService garageService;
        private readonly IFeatureService featureService;
        private readonly IConnectedVehicleLocationService connectedVehicleLocationService;
        private readonly IActiveAlertStateService activeAlertStateService;
        private readonly IThreadInvocationHelper uiThreadInvocation;
        private readonly IMainMapController mapController;
        private readonly INavigationService navigationService;
        private readonly IRolesService rolesService;
        private readonly IGroupRideDeviceService groupRideDeviceService;
        private readonly IAuthStateService authStateService;
        private readonly IFCSService fcsService;
        private readonly IConnectedVehicleRemoteWakeService remoteWakeService;

        /// <summary>
        /// Shared by SetSelectedGarageMemberAsync and UpdateIsLocatingVehicle, so a selection swap
        /// and a locating-flag calculation never interleave. SetSelectedGarageMemberAsync schedules
        /// the update only after it has released this lock.
        /// </summary>
        private SafeMutex locatingMutex = new SafeMutex();
        /// <summary>
        /// Taken only by ToggleVehicleLocationAlerts, so overlapping toggle requests from the
        /// switch run one after another.
        /// </summary>
        private SafeMutex vehicleChangesMutex = new SafeMutex();

        /// <summary>
        /// Key of the last handled active alert, built as VIN plus notification type.
        /// ActiveAlertStateService_OnSelectedVehicleActiveAlertUpdated compares against it to skip
        /// repeats of the same alert.
        /// </summary>
        private string lastActiveAlert = string.Empty;
        /// <summary>
        /// A single instance, reused by every TitleText read to turn connected data into the
        /// location part of the title.
        /// </summary>
        private ConnectedDataToLocationStringConverter connectedDataToLocationStringConverter = new ConnectedDataToLocationStringConverter();

        /// <summary>
        /// Slot the card takes when nothing needs attention; a pending bump, geofence breach or
        /// disconnected device moves it to slot 0.
        /// </summary>
        public const int OrderIndexDefault = 4;

        /// <summary>
        /// Noun inserted into the bumped and moved alert titles. The IND SKU uses the lowercased
        /// bike string; every other SKU uses the lowercase vehicle string.
        /// </summary>
        public string VehicleType
        {
            get
            {
                return AppConfig.AppSku == AppSku.IND
                    ? StringResources.Bike.ToLower()
                    : StringResources.VehicleLowercase;
            }
        }

        private Vehicle selectedGarageMember;
        /// <summary>
        /// Almost all display properties derive from this vehicle, so the setter raises each
        /// dependent. The equality check stops a second round of notifications when the same
        /// vehicle is assigned again.
        /// </summary>
        public Vehicle SelectedGarageMember
        {
            get => selectedGarageMember;
            protected set
            {
                if (object.Equals(selectedGarageMember, value))
                {
                    return;
                }

                selectedGarageMember = value;

                RaisePropertyChanged(nameof(ConnectedData));
                RaisePropertyChanged(nameof(ConnectedVehicleSecuritySettings));
                RaisePropertyChanged(nameof(TitleText));
                RaisePropertyChanged(nameof(ShowPulseAnimation));
                RaisePropertyChanged(nameof(IsLocationAlertsToggledOn));
                RaisePropertyChanged(nameof(ShowLocationAlerts));
                RaisePropertyChanged(nameof(IsAlertToggleEnabled));
                RaisePropertyChanged(nameof(CardImage));
                RaisePropertyChanged(nameof(IsPluginDeviceDisconnected));
                RaisePropertyChanged(nameof(AlertTitleText));
                RaisePropertyChanged(nameof(AlertButtonText));
                RaisePropertyChanged(nameof(PulseAnimationColor));
                RaisePropertyChanged(nameof(HasActiveLocationAlert));
                RaisePropertyChanged(nameof(LocationAlertImage));
                RaisePropertyChanged(nameof(IsRemoteWakeVisible));
                RaisePropertyChanged(nameof(SelectedGarageMember));
            }
        }

        /// <summary>
        /// Null when no vehicle is selected or its connected data is not ConnectedVehicleData; the
        /// properties below then fall back to empty, false or default values.
        /// </summary>
        public ConnectedVehicleData ConnectedData => SelectedGarageMember?.ConnectedDataProperties as ConnectedVehicleData;

        public VehicleSecuritySettings ConnectedVehicleSecuritySettings => ConnectedData?.SecuritySettings;

        /// <summary>
        /// Empty while the device is disconnected, while the card is locating, or when there is no
        /// data. Otherwise the location string and state abbreviation are joined: a location "Mesa"
        /// with abbreviation "AZ" gives "Mesa, AZ", and an empty abbreviation leaves just "Mesa". A
        /// converter exception is logged and yields an empty title instead of breaking the binding.
        /// </summary>
        public string TitleText
        {
            get
            {
                string localizedFirstTitle = string.Empty;
                try
                {
                    var isLocationAlertEnabled = featureService.IsLocationAlertsEnabled();
                    var hasLocationAlertPermissions = ConnectedVehicleSecuritySettings?.HasLocationAlertPermissions == true;
                    if (!IsPluginDeviceDisconnected && !IsLocatingVehicle && ConnectedData != null)
                    {
                        var selectedState = (string)new StateNameToAbbreviationConverter().Convert(ConnectedData.Address?.State, typeof(string), null, null);
                        var selected = connectedDataToLocationStringConverter.Convert(ConnectedData, typeof(string), null, null)?.ToString();
                        localizedFirstTitle = !string.IsNullOrEmpty(selectedState) ? $"{selected}, {selectedState}" : selected;
                    }
                }
                catch (Exception ex)
                {
                    this.Log().Warn(ex, "Failed to construct title text for location card.");
                }

                return localizedFirstTitle;
            }
        }

        /// <summary>
        /// The location snapshot image path, or empty when the device is disconnected or there is
        /// no connected data.
        /// </summary>
        public string CardImage
        {
            get
            {
                string cardImage = string.Empty;
                if (!IsPluginDeviceDisconnected && ConnectedData != null)
                {
                    cardImage = ConnectedData.LocationSnapshotPath;
                }

                return cardImage;
            }
        }

        private bool isLocatingVehicle;
        /// <summary>
        /// TitleText goes blank while locating, so changing this flag raises TitleText as well.
        /// </summary>
        public bool IsLocatingVehicle
        {
            get => isLocatingVehicle;
            protected set
            {
                if (isLocatingVehicle == value)
                {
                    return;
                }
                isLocatingVehicle = value;
                RaisePropertyChanged(nameof(TitleText));
                RaisePropertyChanged(nameof(IsLocatingVehicle));
            }
        }

        private bool showVehicleSecuritySettingsStatusActivityIndicator;
        /// <summary>
        /// Driven by the security-settings status event; it is true while a settings change has not
        /// yet been applied.
        /// </summary>
        public bool ShowVehicleSecuritySettingsStatusActivityIndicator
        {
            get => showVehicleSecuritySettingsStatusActivityIndicator;
            protected set
            {
                if (showVehicleSecuritySettingsStatusActivityIndicator == value)
                {
                    return;
                }
                showVehicleSecuritySettingsStatusActivityIndicator = value;
                RaisePropertyChanged(nameof(ShowVehicleSecuritySettingsStatusActivityIndicator));
            }
        }

        private int orderIndex = OrderIndexDefault;
        public int OrderIndex
        {
            get => orderIndex;
            protected set
            {
                if (orderIndex == value)
                {
                    return;
                }
                orderIndex = value;
                RaisePropertyChanged(nameof(OrderIndex));
            }
        }

        private bool isVisible;
        public bool IsVisible
        {
            get => isVisible;
            protected set
            {
                if (isVisible == value)
                {
                    return;
                }
                isVisible = value;
                RaisePropertyChanged(nameof(IsVisible));
            }
        }

        /// <summary>
        /// Comparing with true turns a missing data object into false, so a vehicle without
        /// connected data counts as connected.
        /// </summary>
        public bool IsPluginDeviceDisconnected => ConnectedData?.IsPluginDeviceDisconnected == true;

        /// <summary>
        /// The pulse shows only when the feature is on, the device is connected, alerts are toggled
        /// on, no setting change is pending, and a profile color is set. ProfileColor stays
        /// Color.Default until SetProfileColorForVehicle finishes, so the pulse cannot appear
        /// before then.
        /// </summary>
        public bool ShowPulseAnimation
        {
            get
            {
                var showPulseAnimation = false;
                var showPulseAnimationMQTT = ConnectedVehicleSecuritySettings?.HasPendingSettingChange == true;
                if (featureService.IsLocationAlertsEnabled() &&
                    !IsPluginDeviceDisconnected &&
                    IsLocationAlertsToggledOn &&
                    !showPulseAnimationMQTT &&
                    ProfileColor != Color.Default)
                {
                    showPulseAnimation = true;
                }
                return showPulseAnimation;
            }
        }

        /// <summary>
        /// Hidden until a profile color other than Color.Default has been assigned.
        /// </summary>
        public bool ShowProfileControl => ProfileColor != Color.Default;

        /// <summary>
        /// A disconnected device takes priority over any alert. A bump or geofence alert gives a
        /// title-cased message with VehicleType filled in; any other notification type leaves the
        /// title empty.
        /// </summary>
        public string AlertTitleText
        {
            get
            {
                var title = string.Empty;
                if (IsPluginDeviceDisconnected)
                {
                    title = StringResources.DeviceDisconnectedTitle;
                }
                else if (activeAlertStateService.SelectedVehicleActiveAlert != null)
                {
                    if (activeAlertStateService.SelectedVehicleActiveAlert.NotificationType.IsEqualTo(NotificationTypeEnum.BumpAlert))
                    {
                        title = string.Format(StringResources.VehicleHasBeenBumpedText, VehicleType).ToTitleCase();
                    }
                    else if (activeAlertStateService.SelectedVehicleActiveAlert.NotificationType.IsEqualTo(NotificationTypeEnum.GeofenceBreach))
                    {
                        title = string.Format(StringResources.VehicleHasMovedText, VehicleType).ToTitleCase();
                    }
                }

                return title;
            }
        }

        /// <summary>
        /// Starts from the location-alerts label and is overridden in priority order: troubleshoot
        /// when disconnected, then dismiss for a bump, then stop for a geofence breach. Other alert
        /// types keep the default label.
        /// </summary>
        public string AlertButtonText
        {
            get
            {
                var alertText = StringResources.LocationAlertsTitle;
                if (IsPluginDeviceDisconnected)
                {
                    alertText = StringResources.Troubleshoot;
                }
                else if (activeAlertStateService.SelectedVehicleActiveAlert != null)
                {
                    var alertType = activeAlertStateService.SelectedVehicleActiveAlert.NotificationType;
                    if (alertType.IsEqualTo(NotificationTypeEnum.BumpAlert))
                    {
                        alertText = StringResources.DismissAlertText;
                    }
                    else if (alertType.IsEqualTo(NotificationTypeEnum.GeofenceBreach))
                    {
                        alertText = StringResources.StopAlertText;
                    }
                }

                return alertText;
            }
        }

        /// <summary>
        /// The getter reads the vehicle's real setting, and the setter never stores the value.
        /// Setting true while the settings say false starts a fire-and-forget toggle, yet the
        /// getter keeps returning false until the settings object updates. Change is raised in
        /// every case so a bound switch snaps back to the real state.
        /// </summary>
        public bool IsLocationAlertsToggledOn
        {
            get => ConnectedVehicleSecuritySettings?.IsLocationAlertsEnabled == true;
            set
            {
                if (IsLocationAlertsToggledOn == value)
                {
                    return;
                }

                if (ConnectedVehicleSecuritySettings == null)
                {
                }
                else if (ConnectedVehicleSecuritySettings.IsLocationAlertsEnabled != value)
                {
                    ToggleVehicleLocationAlerts().Forget();
                }

                RaisePropertyChanged(nameof(ShowPulseAnimation));
                RaisePropertyChanged(nameof(IsLocationAlertsToggledOn));
            }
        }

        /// <summary>
        /// True for any active alert on the selected vehicle, whatever its type.
        /// </summary>
        public bool IsLocationAlertActivated => activeAlertStateService.SelectedVehicleActiveAlert != null;

        /// <summary>
        /// Green only when there is no active alert and the device is connected; any alert or a
        /// disconnected device turns the pulse red.
        /// </summary>
        public Color PulseAnimationColor => !IsLocationAlertActivated && !IsPluginDeviceDisconnected
            ? Color.Green
            : Color.Red;

        /// <summary>
        /// A disconnected device always counts. Otherwise alerts must be supported and the active
        /// alert must be a bump or geofence breach; other types do not count. This drives the card
        /// to the top via OrderIndex and gates OnLocationAlertTapped.
        /// </summary>
        public bool HasActiveLocationAlert
        {
            get
            {
                var hasActiveAlert = false;
                if (IsPluginDeviceDisconnected)
                {
                    hasActiveAlert = true;
                }
                else if (activeAlertStateService.AreLocationAlertsSupported &&
                    IsLocationAlertActivated)
                {
                    var alertType = activeAlertStateService.SelectedVehicleActiveAlert?.NotificationType;
                    if (alertType.IsEqualTo(NotificationTypeEnum.BumpAlert) ||
                        alertType.IsEqualTo(NotificationTypeEnum.GeofenceBreach))
                    {
                        hasActiveAlert = true;
                    }
                }

                return hasActiveAlert;
            }
        }

        /// <summary>
        /// The icon choice is left entirely to the alert state service, which receives the current
        /// alert and vehicle, either of which may be null.
        /// </summary>
        public string LocationAlertImage => activeAlertStateService.GetAlertNotificationIcon(
            activeAlertStateService.SelectedVehicleActiveAlert,
            SelectedGarageMember);

        private bool fcsEnabled;
        /// <summary>
        /// Per-model "LocationAlerts" flag fetched from fcsService after each selection. It is
        /// reset to false when the vehicle is cleared, and ShowLocationAlerts is raised whenever it
        /// changes.
        /// </summary>
        public bool FcsEnabled
        {
            get => fcsEnabled;
            protected set
            {
                if (fcsEnabled == value)
                {
                    return;
                }
                fcsEnabled = value;
                RaisePropertyChanged(nameof(ShowLocationAlerts));
                RaisePropertyChanged(nameof(FcsEnabled));
            }
        }

        /// <summary>
        /// Example: feature on, FcsEnabled true and permissions granted gives true; a disconnected
        /// device alone also gives true. If subscription gating is then on and the vehicle is
        /// connected-eligible, the result is replaced by whether it has a valid subscription, so
        /// eligible vehicles without one hide alerts even when disconnected. Ineligible vehicles
        /// keep the first result.
        /// </summary>
        public bool ShowLocationAlerts
        {
            get
            {
                bool showLocationAlerts =
                    (featureService.IsLocationAlertsEnabled() &&
                     FcsEnabled &&
                     ConnectedVehicleSecuritySettings?.HasLocationAlertPermissions == true) ||
                    IsPluginDeviceDisconnected;

                if (showLocationAlerts && featureService.IsRideCommandPlusSubscriptionsEnabled())
                {
                    if (SelectedGarageMember?.IsConnectedEligible == true)
                    {
                        showLocationAlerts = SelectedGarageMember?.ConnectedVehicleData?.HasValidRideCommandPlusSubscription == true;
                    }
                }

                return showLocationAlerts;
            }
        }

        /// <summary>
        /// Passes a null VIN when no vehicle is selected, leaving that case to the alert state
        /// service.
        /// </summary>
        public bool IsAlertToggleEnabled => activeAlertStateService.IsAlertToggleEnabled(SelectedGarageMember?.Vin);

        private Color profileColor = Color.Default;
        public Color ProfileColor
        {
            get => profileColor;
            protected set
            {
                if (profileColor == value)
                {
                    return;
                }
                profileColor = value;
                RaisePropertyChanged(nameof(ShowPulseAnimation));
                RaisePropertyChanged(nameof(ShowProfileControl));
                RaisePropertyChanged(nameof(ProfileColor));
            }
        }

        private double iconWakeOpacity = 1;
        /// <summary>
        /// Lowered to 0.5 while a wake request runs and put back to 1 in OnWakeVehicleTapped's
        /// finally block.
        /// </summary>
        public double IconWakeOpacity
        {
            get => iconWakeOpacity;
            protected set
            {
                if (iconWakeOpacity == value)
                {
                    return;
                }
                iconWakeOpacity = value;
                RaisePropertyChanged(nameof(IconWakeOpacity));
            }
        }

        public bool IsRemoteWakeVisible => remoteWakeService.IsRemoteWakeAvailable(SelectedGarageMember);

        /// <summary>
        /// Always false; this card reports its progress through IsLocatingVehicle instead.
        /// </summary>
        public bool IsLoading => false;

        private ICommand tappedCommand;
        /// <summary>
        /// Each command is built on first access and then cached, so bindings always get the same
        /// instance.
        /// </summary>
        public ICommand TappedCommand => tappedCommand ??
            (tappedCommand = new CommandEx(
                async _ => await OnTapped(_),
                null,
                nameof(TappedCommand)));

        private ICommand locationAlertTappedCommand;
        public ICommand LocationAlertTappedCommand => locationAlertTappedCommand ??
            (locationAlertTappedCommand = new CommandEx(
                async () => await OnLocationAlertTapped(),
                null,
                nameof(LocationAlertTappedCommand)));

        private ICommand wakeVehicleCommand;
        public ICommand WakeVehicleCommand => wakeVehicleCommand ??
            (wakeVehicleCommand = new CommandEx(
                async () => await OnWakeVehicleTapped(),
                null,
                nameof(WakeVehicleCommand)));

        private bool showDebugInfo;

        /// <summary>
        /// Only stores services and subscribes to events; it does no loading. A vehicle that was
        /// already selected before construction is picked up only when InitializeAsync runs.
        /// </summary>
        public VehicleLocationCardModel(
            IGarageService garageService,
            IFeatureService featureService,
            IConnectedVehicleLocationService connectedVehicleLocationService,
            IActiveAlertStateService activeAlertStateService,
            IThreadInvocationHelper uiThreadInvocation,
            IMainMapController mapController,
            INavigationService navigationService,
            IRolesService rolesService,
            IGroupRideDeviceService groupRideDeviceService,
            IAuthStateService authStateService,
            IFCSService fcsService,
            IConnectedVehicleRemoteWakeService remoteWakeService)
        {
            this.garageService = garageService;
            this.featureService = featureService;
            this.connectedVehicleLocationService = connectedVehicleLocationService;
            this.activeAlertStateService = activeAlertStateService;
            this.uiThreadInvocation = uiThreadInvocation;
            this.mapController = mapController;
            this.navigationService = navigationService;
            this.rolesService = rolesService;
            this.groupRideDeviceService = groupRideDeviceService;
            this.authStateService = authStateService;
            this.fcsService = fcsService;
            this.remoteWakeService = remoteWakeService;

            garageService.OnSelectedGarageMemberChanged += GarageService_OnSelectedGarageMemberChanged;
            activeAlertStateService.OnLocationAlertsSettingsChanged += ActiveAlertStateService_OnLocationAlertsSettingsChanged;
            activeAlertStateService.OnSelectedVehicleActiveAlertUpdated += ActiveAlertStateService_OnSelectedVehicleActiveAlertUpdated;
            rolesService.OnVehiclePolicyUpdated += RolesService_OnVehiclePolicyUpdated;
            activeAlertStateService.OnVehicleSecuritySettingsStatusApplied += ActiveAlertStateService_OnVehicleSecuritySettingsStatusApplied;
            groupRideDeviceService.OnGroupRideDeviceProfileUpdated += GroupRideDeviceService_OnGroupRideDeviceProfileUpdated;
        }

        /// <summary>
        /// Loads the card from whatever the garage currently has selected, using the same path as a
        /// selection-change event.
        /// </summary>
        public async Task InitializeAsync()
        {
            await SetSelectedGarageMemberAsync(garageService.SelectedGarageMember);
        }

        #region Helpers
        /// <summary>
        /// Swaps the card to a new vehicle under locatingMutex. It detaches from the old vehicle,
        /// checks location permission and subscription, attaches to the new vehicle, then starts
        /// main-thread work for the snapshot, color, FCS flag and card placement. Non-vehicle
        /// garageables are treated as null.
        /// </summary>
        protected async Task SetSelectedGarageMemberAsync(IGarageable garageable)
        {
            var newSelectedVehicle = garageable as Vehicle;

            // Neither an old nor a new vehicle exists, so there is nothing to detach or attach.
            if (SelectedGarageMember == null && newSelectedVehicle == null)
            {
                return;
            }

            var isLocked = false;
            try
            {
                // WaitAsync reports whether the lock was taken, and the finally block releases
                // only in that case.
                isLocked = await locatingMutex.WaitAsync();
                // An unchanged VIN means no swap is needed; the comparison ignores case, so
                // "abc123" and "ABC123" count as the same vehicle.
                if (string.Equals(SelectedGarageMember?.Vin, newSelectedVehicle?.Vin, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                // Handlers are removed from the old vehicle, its data and its settings first, so
                // their later changes no longer update this card.
                if (SelectedGarageMember != null)
                {
                    SelectedGarageMember.PropertyChanged -= SelectedGarageMember_PropertyChanged;
                    if (ConnectedData != null)
                    {
                        ConnectedData.PropertyChanged -= ConnectedData_PropertyChanged;
                    }

                    if (ConnectedVehicleSecuritySettings != null)
                    {
                        ConnectedVehicleSecuritySettings.PropertyChanged -= ConnectedVehicleSecuritySettings_PropertyChanged;
                    }

                    // The card is cleared before the new vehicle is checked, so a vehicle that
                    // fails the checks leaves the card empty rather than showing the previous one.
                    SelectedGarageMember = null;
                    FcsEnabled = false;
                }

                if (newSelectedVehicle != null)
                {
                    var meetsLocationPermissions = false;
                    var meetsSubscriptionReqs = true;
                    // Permission is asked only when signed in; otherwise meetsLocationPermissions
                    // stays false and the vehicle is rejected.
                    if (authStateService.CurrentState == AuthenticationState.Authenticated)
                    {
                        // Check location permissions
                        meetsLocationPermissions = await connectedVehicleLocationService.HasConnectedVehiclePermission(
                            newSelectedVehicle,
                            "view_location",
                            true);
                    }

                    // Subscription gating applies only to connected-eligible vehicles. Missing
                    // connected data counts as having no valid subscription.
                    if (featureService.IsRideCommandPlusSubscriptionsEnabled())
                    {
                        if (newSelectedVehicle.IsConnectedEligible == true)
                        {
                            meetsSubscriptionReqs = newSelectedVehicle.ConnectedVehicleData?.HasValidRideCommandPlusSubscription
                                                    ?? false;
                        }
                    }

                    if (!meetsLocationPermissions || !meetsSubscriptionReqs)
                    {
                        return;
                    }

                    // The vehicle is assigned before the UI work is scheduled, so the lambda's
                    // reads of SelectedGarageMember see the new vehicle.
                    SelectedGarageMember = newSelectedVehicle;

                    // This work is not awaited, and handler attachment below goes ahead at once.
                    // Within it, the order matters: UpdateCardVisibilityAndOrderIndexProperties
                    // runs last so it sees the fresh FCS flag.
                    uiThreadInvocation.InvokeOnMainThreadAsync(async () =>
                    {
                        connectedVehicleLocationService.UpdateSnapshotWithDefault(newSelectedVehicle, true).Forget();
                        // Note: This also calls RaisePropertyChanged
                        await SetProfileColorForVehicle(newSelectedVehicle.Vin);

                        var enabled = await fcsService.IsFeatureEnabledForModel(
                            SelectedGarageMember.ModelId,
                            "LocationAlerts");

                        FcsEnabled = enabled;

                        await UpdateCardVisibilityAndOrderIndexProperties();
                    }).Forget();

                    // Handlers are attached to ConnectedData and the security settings only when
                    // they exist; the settings handler is re-attached later by
                    // ConnectedData_PropertyChanged if the settings object is replaced.
                    SelectedGarageMember.PropertyChanged += SelectedGarageMember_PropertyChanged;
                    if (ConnectedData != null)
                    {
                        ConnectedData.PropertyChanged += ConnectedData_PropertyChanged;
                    }

                    if (ConnectedVehicleSecuritySettings != null)
                    {
                        ConnectedVehicleSecuritySettings.PropertyChanged += ConnectedVehicleSecuritySettings_PropertyChanged;
                    }
                }
            }
            catch (SafeMutexDeadlockException mutexEx)
            {
                // A SafeMutex deadlock is reported to the console and the swap is abandoned,
                // leaving whatever state was reached.
                System.Console.WriteLine($"[SafeMutex] Deadlock occurred setting selected garage member to '{garageable?.Guid}'; exiting. {mutexEx}");
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Failed to set selected garage member.");
            }
            finally
            {
                // The lock is released before UpdateIsLocatingVehicle is scheduled, because that
                // method takes the same mutex. It is scheduled only when a vehicle ended up
                // selected.
                if (isLocked)
                {
                    locatingMutex.Release();
                    if (SelectedGarageMember != null)
                    {
                        uiThreadInvocation.InvokeOnBackgroundThread(() => UpdateIsLocatingVehicle()).Forget();
                    }
                }
            }
        }

        /// <summary>
        /// Asks the alert state service to flip location alerts for the selected vehicle. It runs
        /// one call at a time under vehicleChangesMutex and swallows errors into the log.
        /// </summary>
        protected async Task ToggleVehicleLocationAlerts()
        {
            var isLocked = false;

            try
            {
                isLocked = await vehicleChangesMutex.WaitAsync();

                // Without security settings there is nothing to toggle; the finally block still
                // releases the lock.
                if (ConnectedVehicleSecuritySettings == null)
                {
                    return;
                }

                if (SelectedGarageMember != null)
                {
                    // The alert properties are raised only when the service reports that a toggle
                    // actually happened.
                    var wasToggled = await activeAlertStateService.ToggleLocationAlerts(SelectedGarageMember);

                    if (wasToggled)
                    {
                        RaiseLocationAlertPropertiesChanged();
                    }
                }

                return;
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Failed to toggle vehicle location alerts.");
            }
            finally
            {
                if (isLocked)
                {
                    vehicleChangesMutex.Release();
                }
            }
        }

        /// <summary>
        /// Recomputes IsLocatingVehicle: the card is "locating" when it has neither a recorded
        /// location nor a snapshot. It also requests a snapshot when a location exists without one.
        /// </summary>
        protected async Task UpdateIsLocatingVehicle()
        {
            var isLocated = false;

            var isLocked = false;
            try
            {
                isLocked = await locatingMutex.WaitAsync();
                // Each != false treats a missing value as true. Alerts off with a pending change
                // still qualifies; alerts off with no pending change leaves the flag false.
                if (SelectedGarageMember != null &&
                    !IsPluginDeviceDisconnected &&
                    (SelectedGarageMember.ConnectedVehicleData?.SecuritySettings?.IsLocationAlertsEnabled != false ||
                     SelectedGarageMember.ConnectedVehicleData?.SecuritySettings?.HasPendingSettingChange != false))
                {
                    // Example: no recorded location and an empty snapshot path gives true; either
                    // one being present gives false.
                    isLocated = ConnectedData?.LastRecordedLocation == null &&
                        string.IsNullOrEmpty(ConnectedData?.LocationSnapshotPath);
                }

                // A known location without an image triggers snapshot generation, which is
                // expected to set LocationSnapshotPath and, through ConnectedData_PropertyChanged,
                // re-run this method.
                if (ConnectedData?.LastRecordedLocation != null)
                {
                    if (string.IsNullOrEmpty(ConnectedData?.LocationSnapshotPath))
                    {
                        connectedVehicleLocationService.UpdateSnapshotWithDefault(SelectedGarageMember, false).Forget();
                    }
                }

                if (isLocated != IsLocatingVehicle)
                {
                    IsLocatingVehicle = isLocated;
                }
            }
            catch (SafeMutexDeadlockException mutexEx)
            {
                System.Console.WriteLine($"[SafeMutex] Deadlock encountered updating the IsLocationVehicle property; exiting.  {mutexEx}");
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Failed to update IsLoading property.");
                // On failure the flag is forced off so TitleText is not left blank indefinitely.
                IsLocatingVehicle = false;
            }
            finally
            {
                // Queued on the UI thread in every path, including a deadlock, so the title, image
                // and flag are always re-read.
                uiThreadInvocation.BeginInvoke(() =>
                {
                    RaisePropertyChanged(nameof(TitleText));
                    RaisePropertyChanged(nameof(CardImage));
                    RaisePropertyChanged(nameof(IsLocatingVehicle));
                });

                if (isLocked)
                {
                    locatingMutex.Release();
                }
            }
        }

        /// <summary>
        /// Visible only with view_location permission and location services not disabled in privacy
        /// settings; with no vehicle selected the card hides.
        /// </summary>
        protected async Task UpdateCardVisibilityAndOrderIndexProperties()
        {
            var isVisible = false;
            if (SelectedGarageMember != null)
            {
                var hasLocatePerms = await connectedVehicleLocationService.HasConnectedVehiclePermission(
                SelectedGarageMember,
                "view_location",
                true);
                // Missing privacy settings count as services not disabled.
                var hasServicePrivacyDisabled = SelectedGarageMember.PrivacySettings?.LocationServicesDisabled ?? false;
                isVisible = hasLocatePerms && !hasServicePrivacyDisabled;
            }

            if (IsVisible != isVisible)
            {
                IsVisible = isVisible;
                RaisePropertyChanged(nameof(IsVisible));
            }

            // If there are pending alerts, show at top
            var orderIndex = OrderIndexDefault;
            // The alert check reuses HasActiveLocationAlert, so a disconnected device also moves
            // the card to slot 0.
            if (HasActiveLocationAlert)
            {
                orderIndex = 0;
            }

            if (OrderIndex != orderIndex)
            {
                OrderIndex = orderIndex;
                RaisePropertyChanged(nameof(OrderIndex));
            }
        }

        /// <summary>
        /// Chooses the pulse and profile color. ORV uses the group-ride device profile color,
        /// falling back to blue when the device or color is missing; every other SKU uses the app's
        /// primary color.
        /// </summary>
        protected async Task SetProfileColorForVehicle(string vin)
        {
            var result = Color.FromHex(EntityColor.Blue.GetDisplayValue());
            if (AppConfig.AppSku == AppSku.ORV)
            {
                var device = await groupRideDeviceService.GetDeviceWithProfileAsync(vin);
                if (device?.Profile?.Color != null)
                {
                    result = Color.FromHex(device.Profile.Color.Value.ToColorString());
                }
            }
            else
            {
                result = ColorPalette.PrimaryAppColor;
            }

            // Assigned on the UI thread; the ProfileColor setter then raises ShowPulseAnimation
            // and ShowProfileControl.
            uiThreadInvocation.BeginInvoke(() => ProfileColor = result);
        }

        /// <summary>
        /// Raises every alert-related property at once and starts a fire-and-forget re-placement of
        /// the card. Exceptions thrown by property-change listeners are swallowed so that callers
        /// inside event handlers keep running.
        /// </summary>
        private void RaiseLocationAlertPropertiesChanged()
        {
            try
            {
                RaisePropertyChanged(nameof(ConnectedData));
                RaisePropertyChanged(nameof(ConnectedVehicleSecuritySettings));
                RaisePropertyChanged(nameof(ShowLocationAlerts));
                RaisePropertyChanged(nameof(ShowPulseAnimation));
                RaisePropertyChanged(nameof(PulseAnimationColor));
                RaisePropertyChanged(nameof(AlertTitleText));
                RaisePropertyChanged(nameof(AlertButtonText));
                RaisePropertyChanged(nameof(IsLocationAlertActivated));
                RaisePropertyChanged(nameof(HasActiveLocationAlert));
                RaisePropertyChanged(nameof(LocationAlertImage));
                RaisePropertyChanged(nameof(IsLocationAlertsToggledOn));
                RaisePropertyChanged(nameof(IsAlertToggleEnabled));
                RaisePropertyChanged(nameof(IsRemoteWakeVisible));
                UpdateCardVisibilityAndOrderIndexProperties().Forget();
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Only privacy changes matter here, because they decide card visibility.
        /// </summary>
        protected void SelectedGarageMember_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Vehicle.PrivacySettings))
            {
                UpdateCardVisibilityAndOrderIndexProperties().Forget();
            }
        }

        /// <summary>
        /// Address or snapshot changes re-run the locating calculation on the calling thread
        /// without waiting. Every change then raises ConnectedData on the main thread, plus extra
        /// properties for security-setting and disconnection changes.
        /// </summary>
        protected async void ConnectedData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ConnectedVehicleData.Address)
                || e.PropertyName == nameof(ConnectedVehicleData.LocationSnapshotPath))
            {
                UpdateIsLocatingVehicle().Forget();
            }

            await uiThreadInvocation.InvokeOnMainThreadAsync(() =>
            {
                RaisePropertyChanged(nameof(ConnectedData));

                // When the settings object is replaced, removing before adding keeps at most one
                // subscription on the current settings object.
                if (e.PropertyName == nameof(ConnectedVehicleData.SecuritySettings))
                {
                    if (ConnectedVehicleSecuritySettings != null)
                    {
                        ConnectedVehicleSecuritySettings.PropertyChanged -= ConnectedVehicleSecuritySettings_PropertyChanged;
                    }

                    if (ConnectedVehicleSecuritySettings != null)
                    {
                        ConnectedVehicleSecuritySettings.PropertyChanged += ConnectedVehicleSecuritySettings_PropertyChanged;
                    }

                    RaiseLocationAlertPropertiesChanged();
                }
                else if (e.PropertyName == nameof(ConnectedVehicleData.IsPluginDeviceDisconnected))
                {
                    RaisePropertyChanged(nameof(IsPluginDeviceDisconnected));
                    RaiseLocationAlertPropertiesChanged();
                }
            });
        }

        /// <summary>
        /// Any setting change first re-syncs the card if it holds no vehicle or a different one
        /// from the garage, then refreshes all alert properties.
        /// </summary>
        protected async void ConnectedVehicleSecuritySettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            await uiThreadInvocation.InvokeOnMainThreadAsync(async () =>
            {
                var currentVehicle = garageService.SelectedGarageMember as Vehicle;
                if (currentVehicle != null)
                {
                    if (SelectedGarageMember == null || SelectedGarageMember.Vin != currentVehicle.Vin)
                    {
                        // Need to init from the current selected vehicle in garage
                        await SetSelectedGarageMemberAsync(currentVehicle);
                    }
                }

                RaiseLocationAlertPropertiesChanged();
            });
        }

        /// <summary>
        /// Runs the full swap on the main thread, then refreshes alert properties, which also
        /// re-places the card.
        /// </summary>
        protected async void GarageService_OnSelectedGarageMemberChanged(object sender, IGarageable e)
        {
            await uiThreadInvocation.InvokeOnMainThreadAsync(async () =>
            {
                await SetSelectedGarageMemberAsync(e);
                RaiseLocationAlertPropertiesChanged();
            });
        }

        /// <summary>
        /// Acts only for the card's current vehicle. If the garage has moved on to another vehicle,
        /// the card re-syncs to it; otherwise the new settings are copied into the card's vehicle
        /// data.
        /// </summary>
        protected async void ActiveAlertStateService_OnLocationAlertsSettingsChanged(object sender, Vehicle vehicle)
        {
            if (vehicle.Vin == SelectedGarageMember?.Vin)
            {
                await uiThreadInvocation.InvokeOnMainThreadAsync(async () =>
                {
                    var currentVehicle = garageService.SelectedGarageMember as Vehicle;
                    if (currentVehicle != null &&
                        (SelectedGarageMember == null || SelectedGarageMember.Vin != currentVehicle.Vin))
                    {
                        // Need to init from the current selected vehicle in garage
                        await SetSelectedGarageMemberAsync(currentVehicle);
                    }
                    else
                    {
                        SelectedGarageMember.ConnectedVehicleData.SecuritySettings = vehicle.ConnectedVehicleData.SecuritySettings;
                    }

                    RaiseLocationAlertPropertiesChanged();
                });
            }
        }

        /// <summary>
        /// Skips updates whose VIN-plus-type key matches the last one handled, so repeated reports
        /// of the same alert do not trigger another refresh.
        /// </summary>
        protected async void ActiveAlertStateService_OnSelectedVehicleActiveAlertUpdated(object sender, ConnectedVehicleActiveAlert alert)
        {
            if (alert?.Vin + alert?.NotificationType != lastActiveAlert)
            {
                lastActiveAlert = alert?.Vin + alert?.NotificationType;
                await uiThreadInvocation.InvokeOnMainThreadAsync(async () =>
                {
                    var currentVehicle = garageService.SelectedGarageMember as Vehicle;
                    if (currentVehicle != null)
                    {
                        if (SelectedGarageMember == null || SelectedGarageMember.Vin != currentVehicle.Vin)
                        {
                            // Need to init from the current selected vehicle in garage
                            await SetSelectedGarageMemberAsync(garageService.SelectedGarageMember);
                        }
                    }

                    RaiseLocationAlertPropertiesChanged();
                });
            }
        }

        /// <summary>
        /// Re-runs the swap for the garage's vehicle when its policy changes.
        /// SetSelectedGarageMemberAsync returns early for an unchanged VIN, so permissions are
        /// re-checked only when the card holds no vehicle or a different one, for example after an
        /// earlier permission failure left it empty.
        /// </summary>
        protected async void RolesService_OnVehiclePolicyUpdated(object sender, VehiclePolicyContract e)
        {
            IGarageable currentVehicle = garageService.SelectedGarageMember;
            Vehicle vehicle = currentVehicle as Vehicle;
            if (vehicle != null)
            {
                if (vehicle.Vin == e?.Vin)
                {
                    await uiThreadInvocation.InvokeOnMainThreadAsync(async () =>
                    {
                        await SetSelectedGarageMemberAsync(vehicle);
                        RaiseLocationAlertPropertiesChanged();
                    });
                }
            }
        }

        /// <summary>
        /// Shows the activity indicator until the service reports the settings status as applied.
        /// </summary>
        protected void ActiveAlertStateService_OnVehicleSecuritySettingsStatusApplied(object sender, bool isStatusApplied)
        {
            uiThreadInvocation.InvokeOnMainThreadAsync(() =>
            {
                ShowVehicleSecuritySettingsStatusActivityIndicator = !isStatusApplied;
            });
        }

        /// <summary>
        /// Matches the profile to the garage's vehicle by comparing its VIN with DeviceId. A
        /// profile with no color falls back to blue; this assignment happens on the thread that
        /// raised the event.
        /// </summary>
        protected void GroupRideDeviceService_OnGroupRideDeviceProfileUpdated(object sender, GroupRideDeviceProfile deviceProfile)
        {
            var currentVehicle = garageService.SelectedGarageMember as Vehicle;
            if (currentVehicle != null)
            {
                if (currentVehicle.Vin == deviceProfile?.DeviceId)
                {
                    ProfileColor = Color.FromHex((deviceProfile.Color ?? EntityColor.Blue).ToColorString());
                }
            }
        }
        #endregion

        #region Tapped Handlers
        /// <summary>
        /// Tags an analytics event and asks the map controller to locate the card's vehicle, which
        /// may be null.
        /// </summary>
        protected async Task OnTapped(object arg)
        {
            App.Localytics.TagEvent(AnalyticsEventTags.HomePage.TapLocatorCard);
            await this.mapController.LocateVehicles(this.SelectedGarageMember);
        }

        /// <summary>
        /// Handles a tap on the alert area, according to the state HasActiveLocationAlert
        /// describes. A disconnected device opens the subscription page. An alert opens the default
        /// popup, adding confirm and cancel commands for setting-changing non-bump alerts and for
        /// bump alerts; other alerts get the popup with the default parameters only.
        /// </summary>
        protected async Task OnLocationAlertTapped()
        {
            try
            {
                // Pending bump, geofence breach, or disconnected device
                if (!HasActiveLocationAlert)
                {
                    return;
                }

                // The disconnected check comes before the alert check, matching the priority used
                // by AlertTitleText and AlertButtonText.
                if (IsPluginDeviceDisconnected)
                {
                    await this.navigationService.NavigateTo<RideCommandPlusSubscriptionPageModel>();
                    return;
                }

                var currentVehicleAlert = activeAlertStateService.SelectedVehicleActiveAlert;
                if (currentVehicleAlert != null)
                {
                    NavigationParameters parameters = activeAlertStateService.GetDefaultPopupNavigationParameters(
                        currentVehicleAlert,
                        this.SelectedGarageMember);

                    // A null parameter set means no popup is shown.
                    if (parameters != null)
                    {
                        // Cancel current location alert, then turn off location alerts
                        if (currentVehicleAlert.WillDismissalTriggerSettingChange &&
                            !currentVehicleAlert.NotificationType.IsEqualTo(NotificationTypeEnum.BumpAlert))
                        {
                            parameters.Add("ConfirmCommand", new CommandEx(async () =>
                            {
                                await uiThreadInvocation.InvokeOnMainThreadAsync(async () =>
                                {
                                    await this.navigationService.PopPopupAsync();
                                    await activeAlertStateService.ToggleLocationAlerts(this.SelectedGarageMember);
                                });
                            }));

                            parameters.Add("CancelCommand", new CommandEx(async () =>
                            {
                                await this.navigationService.PopPopupAsync();
                            }));
                        }
                        else if (currentVehicleAlert.NotificationType.IsEqualTo(NotificationTypeEnum.BumpAlert))
                        {
                            // Confirm closes the popup and dismisses this particular alert,
                            // captured when the tap happened, rather than whatever alert is
                            // current at confirm time.
                            parameters.Add("ConfirmCommand", new CommandEx(async () =>
                                await uiThreadInvocation.InvokeOnMainThreadAsync(async () =>
                                {
                                    await this.navigationService.PopPopupAsync();
                                    await activeAlertStateService.DismissActiveAlert(currentVehicleAlert, true);
                                })));

                            parameters.Add("CancelCommand", new CommandEx(async () =>
                            {
                                await this.navigationService.PopPopupAsync();
                            }));
                        }

                        await this.navigationService.NavigateToPopup<RideCommandDefaultPopupPageModel>(parameters);
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Failed to process tapped alert.");
            }
        }

        /// <summary>
        /// Dims the wake icon, sends the wake request for the selected vehicle's VIN, and shows the
        /// result in a status dialog; errors are logged.
        /// </summary>
        protected async Task OnWakeVehicleTapped()
        {
            try
            {
                if (SelectedGarageMember != null)
                {
                    // Set state to in progress
                    IconWakeOpacity = 0.5;
                    var requestResult = await remoteWakeService.RequestRemoteWakeAsync(SelectedGarageMember.Vin);
                    await activeAlertStateService.ShowRemoteOperationsStatusDialog(requestResult);
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Failed to process tapped wake vehicle.");
            }
            finally
            {
                // Opacity is restored whether the request succeeded, failed or was skipped because
                // no vehicle was selected.
                IconWakeOpacity = 1;
            }
        }

        #endregion
    }
}
