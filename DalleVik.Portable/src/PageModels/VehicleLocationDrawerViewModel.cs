/*
 * Backs a top drawer that shows one vehicle's location, its distance and bearing from the phone,
 * and its location-alert and ignition-security state. OnNavigatedTo resolves the vehicle from a
 * Guid, a Vehicle or the garage selection, sets the profile color, and hands the vehicle to
 * SetSelectedVehicle. It then validates the vehicle's active alert and starts the compass.
 * SetSelectedVehicle moves PropertyChanged subscriptions from the old vehicle's connected data,
 * security settings and ignition status to the new vehicle's, so later changes in those objects
 * re-raise the bindable properties here. Alert state always passes through
 * ValidateAndSetCurrentLocationAlert, which alertMutex serializes, and HandleDone removes the
 * compass and role-policy subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Pages;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.GroupRide;
using DalleVik.Portable.Services.Share;
using Xamarin.Forms;
using Acr.UserDialogs;
using Polly;
using RoleService.Contracts;
using Splat;
using Xamarin.Essentials;
using Position = DalleVik.Portable.Models.Position;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Most bindable properties here are computed from SelectedVehicle and store no value of their
    /// own, so the class raises their change notifications by name whenever the underlying vehicle
    /// data, settings or alert changes.
    /// </summary>
    public class VehicleLocationDrawerViewModel : TopDrawerViewModel, IEnableLogger
    {
        #region Constants

        private const double MeterToMile = 0.000621;

        #endregion

        #region Fields

        private readonly IGarageService garageService;
        private readonly IConnectedVehicleSecuritySettingsService connectedVehicleSecuritySettingsService;
        private readonly IRolesService rolesService;
        private readonly IRideRecordingStateService rideRecordingStateService;
        private readonly IActiveAlertStateService activeAlertStateService;
        private readonly ILocationService locationService;

        private readonly IXamarinEssentialsService xamarinEssentialsService;
        private readonly IFCSService fcsService;
        private readonly IGroupRideDeviceService groupRideDeviceService;

        /// <summary>
        /// Rate passed to CompassStart in OnNavigatedTo; Compass_ReadingChanged additionally
        /// applies at most one reading per 500 ms.
        /// </summary>
        private readonly SensorSpeed speed = SensorSpeed.UI;
        /// <summary>
        /// Settings object whose PropertyChanged this view model may be subscribed to; it is held
        /// so that handler can be detached before a different object takes its place.
        /// </summary>
        private VehicleSecuritySettings vehicleSecuritySettings;
        /// <summary>
        /// Raw permission flag set by GetLocationAlertValues; the public HasLocationAlertControl
        /// also requires FCSEnabled and the global feature flag.
        /// </summary>
        private bool hasLocationAlertControl;
        /// <summary>
        /// Lower-cased names of the two alert types the drawer accepts;
        /// ValidateAndSetCurrentLocationAlert lower-cases the incoming NotificationType before
        /// Contains, so the match ignores case.
        /// </summary>
        private List<string> supportedNotificationTypes = new List<string> {NotificationTypeEnum.BumpAlert.ToString().ToLower(), NotificationTypeEnum.GeofenceBreach.ToString().ToLower()};
        /// <summary>
        /// Serializes ValidateAndSetCurrentLocationAlert, which navigation, garage changes, alert
        /// pushes and popup commands can each enter.
        /// </summary>
        private SafeMutex alertMutex = new SafeMutex();

        #endregion

        #region Properties

        private VehicleIgnitionSecurityStatus vehicleIgnitionSecurityStatus = VehicleIgnitionSecurityStatus.Empty;

        public VehicleIgnitionSecurityStatus LastVehicleIgnitionSecurityStatus
        {
            get => vehicleIgnitionSecurityStatus;
            protected set
            {
                if (Equals(vehicleIgnitionSecurityStatus, value))
                {
                    return;
                }

                vehicleIgnitionSecurityStatus = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Keeps the returned subscription token referenced for the life of the view model.
        /// </summary>
        private object authenticationStateChangedMessageToken;

        private object privacySettingsChangedMessageSubscription;

        /// <summary>
        /// Delegates to the alert state service, passing a null VIN when no vehicle is selected.
        /// </summary>
        public bool IsAlertToggleEnabled => activeAlertStateService.IsAlertToggleEnabled(SelectedVehicle?.Vin);

        private bool showDebugInfo = false; //should never be left true

        /// <summary>
        /// A new Command is built on each get; exceptions inside the toggle are caught and logged
        /// in ToggleLocationAlertAsync.
        /// </summary>
        public ICommand ToggleLocationAlertCommand =>
            new Command(async () => { await ToggleLocationAlertAsync(); });

        public string SelectedVehicleName => SelectedVehicle?.Name ?? string.Empty;
        public ConnectedVehicleData SelectedConnectedVehicleData => SelectedVehicle?.ConnectedVehicleData;
        public VehiclePrivacySettings SelectedVehiclePrivacySettings => SelectedVehicle?.PrivacySettings;
        public DateTime? SelectedVehicleDataTimestamp => SelectedConnectedVehicleData?.TimeStamp;

        /// <summary>
        /// True unless the RideCommand Plus subscription feature is on and the vehicle is
        /// connected-eligible; in that case the connected data must report a valid subscription,
        /// and missing data counts as false. Example: feature on, eligible vehicle, null
        /// ConnectedVehicleData gives false.
        /// </summary>
        public bool VehicleMeetsRideCommandPlusSubscriptionRequirements
        {
            get
            {
                bool hasSubscriptionRequirement = true;
                if (featureService.IsRideCommandPlusSubscriptionsEnabled() && SelectedVehicle?.IsConnectedEligible == true)
                {
                    hasSubscriptionRequirement = SelectedConnectedVehicleData?.HasValidRideCommandPlusSubscription ?? false;
                }

                return hasSubscriptionRequirement;
            }
        }

        private ConnectedVehicleActiveAlert currentLocationAlert;

        public ConnectedVehicleActiveAlert CurrentLocationAlert
        {
            get => currentLocationAlert;
            protected set
            {
                if (Equals(currentLocationAlert, value))
                {
                    return;
                }

                currentLocationAlert = value;
                RaisePropertyChanged(nameof(CurrentLocationAlertText));
                RaisePropertyChanged(nameof(IsLocationAlertDismissable));
                RaisePropertyChanged(nameof(LocationAlertImageAutomationName));
                RaisePropertyChanged(nameof(LocationAlertImage));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Precedence: a failed subscription requirement gives empty text, a disconnected plugin
        /// device gives Troubleshoot even when an alert exists, a bump alert gives the dismiss
        /// text, any other alert gives the stop text, and no alert keeps the default location
        /// alerts text.
        /// </summary>
        public string CurrentLocationAlertText
        {
            get
            {
                if (!VehicleMeetsRideCommandPlusSubscriptionRequirements)
                {
                    return string.Empty;
                }

                string currentLocationAlertText = StringResources.LocationAlertsText;
                if (IsPluginDeviceDisconnected)
                {
                    currentLocationAlertText = StringResources.Troubleshoot;
                }
                else if (CurrentLocationAlert != null)
                {
                    if (IsLocationAlertDismissable)
                    {
                        currentLocationAlertText = StringResources.DismissAlertText;
                    }
                    else
                    {
                        currentLocationAlertText = StringResources.StopAlertText;
                    }
                }

                return currentLocationAlertText;
            }
        }

        /// <summary>
        /// The is-var pattern binds the last recorded location inside the expression; a null
        /// location gives empty text, otherwise both coordinates use the N5 format, five decimal
        /// places in the current culture.
        /// </summary>
        public string GeoCode => SelectedVehicle is null
            ? string.Empty
            : SelectedVehicle.GetLastRecordedLocationIfExists() is var location && location is null
                ? string.Empty
                : $"{location.Latitude:N5}, {location.Longitude:N5}";

        /// <summary>
        /// The text is empty when there is no SelectedVehicle or it has no recorded location.
        /// </summary>
        public string DistanceToVehicle => SelectedVehicle is null
            ? string.Empty
            : SelectedVehicle.GetLastRecordedLocationIfExists() is { } vehicleLocation
              && locationService.GetCurrentLocation() is var phoneLocation
              && vehicleLocation.DistanceTo(phoneLocation) is var distance
              && User.StaticUseMetricUnits is var useMetricUnits
              && new RideDistanceWithUnitsConverter().Convert(distance, null, useMetricUnits, null).ToString()
              is var dist
                ? $"{dist} {StringResources.CombinedDistanceToVehicleTextAway}"
                : string.Empty;

        /// <summary>
        /// Empty when there is no vehicle, no recorded location, the time counts as stale per
        /// DataIsStale, or the converter does not return a string. The is-var pattern on Time
        /// always matches, so only those checks can produce the empty result; otherwise the elapsed
        /// text is lower-cased after the updated prefix.
        /// </summary>
        public string DistanceTimeUpdate => SelectedVehicle is null
            ? string.Empty
            : SelectedVehicle.GetLastRecordedLocationIfExists() is var location
              && location is { } someLocation
              && someLocation.Time is var updateTime
              && !updateTime.DataIsStale()
              && new TimeElapsedConverter().Convert(updateTime, typeof(string), null, null) is string
                  updatedTime
                ? $"{StringResources.UpdatedText} {updatedTime.ToLower()}"
                : string.Empty;
        
        /// <summary>
        /// Direction indicator angle in degrees, written by Compass_ReadingChanged from the compass
        /// heading and the phone-to-vehicle bearing.
        /// </summary>
        private double rotation;

        public double Rotation
        {
            get => rotation;
            set
            {
                if (rotation == value) return;
                rotation = value;
                RaisePropertyChanged();
            }
        }
        
        /// <summary>
        /// UTC time of the last compass reading that was applied; null until then, so the first
        /// reading is never throttled.
        /// </summary>
        private DateTime? lastCompassUpdateTimestamp;

        public object UserPostitionUpdateToken
        {
            get => userPostitionUpdateToken;

            private set
            {
                if (Equals(userPostitionUpdateToken, value))
                {
                    return;
                }

                userPostitionUpdateToken = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Example: 90 degrees gives pi / 2, about 1.5708.
        /// </summary>
        public double ConvertDegreesToRadians(double angle)
        {
            return (Math.PI * angle / 180.0);
        }

        public double ConvertRadiansToDegrees(double angle)
        {
            return 180.0 * angle / Math.PI;
        }

        // Do not use this method for long distances
        // Fast formula based on Earth being perfect sphere
        public double CalculateRhumbBearing(Position position1, Position position2)
        {
            double lat1 = ConvertDegreesToRadians(position1.Latitude);
            double lat2 = ConvertDegreesToRadians(position2.Latitude);
            double dLon = ConvertDegreesToRadians((position2.Longitude - position1.Longitude));

            // Difference in Mercator-stretched latitude, ln(tan(pi/4 + lat/2)), the axis along
            // which a constant-heading line is straight.
            double dPhi = Math.Log(Math.Tan(lat2 / 2.0 + Math.PI / 4.0) / Math.Tan(lat1 / 2.0 + Math.PI / 4.0));
            // Wraps the longitude difference into -pi..pi so the bearing takes the shorter way
            // across the antimeridian; for example a raw difference of 350 degrees becomes -10
            // degrees.
            if (Math.Abs(dLon) > Math.PI)
            {
                dLon = dLon > 0 ? -(2.0 * Math.PI - dLon) : (2.0 * Math.PI + dLon);
            }

            // Atan2 with the east offset as y and the north offset as x gives the bearing
            // clockwise from north, in -pi..pi.
            double bearing = Math.Atan2(dLon, dPhi);
            // Adding 360 before the remainder maps negative bearings into 0..360; for example -10
            // degrees becomes 350.
            return (ConvertRadiansToDegrees(bearing) + 360.0) % 360.0;
        }

        private object userPostitionUpdateToken;

        /// <summary>
        /// Written on the UI thread by SetProfileColorForVehicle.
        /// </summary>
        private Color profileColor;

        public Color ProfileColor
        {
            get => profileColor;
            protected set
            {
                if (profileColor == value) return;
                profileColor = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// False when the connected data or its security settings are null, because the nullable
        /// result is compared with true.
        /// </summary>
        public bool IsLocationAlertsEnabled => SelectedConnectedVehicleData?.SecuritySettings?.IsLocationAlertsEnabled == true;

        /// <summary>
        /// Only bump alerts, matched ignoring case, are dismissable; any other active alert is
        /// stopped instead, which picks the text in CurrentLocationAlertText.
        /// </summary>
        public bool IsLocationAlertDismissable
        {
            get
            {
                bool isLocationAlertDismissable = false;
                if (CurrentLocationAlert != null && CurrentLocationAlert.NotificationType.IsEqualTo(NotificationTypeEnum.BumpAlert, StringComparison.InvariantCultureIgnoreCase))
                {
                    isLocationAlertDismissable = true;
                }

                return isLocationAlertDismissable;
            }
        }

        private bool fcsEnabled = false;

        /// <summary>
        /// Assigned at the end of each SetSelectedVehicle from the per-model feature check; a
        /// change also re-notifies HasLocationAlertControl and ShouldShowAlertActionButton because
        /// both read this value.
        /// </summary>
        public bool FCSEnabled
        {
            get => fcsEnabled;

            protected set
            {
                if (fcsEnabled == value)
                {
                    return;
                }

                fcsEnabled = value;
                RaisePropertyChanged(nameof(HasLocationAlertControl));
                RaisePropertyChanged(nameof(ShouldShowAlertActionButton));
                RaisePropertyChanged(nameof(FCSEnabled));
            }
        }

        /// <summary>
        /// The getter combines the stored permission with FCSEnabled and the feature flag, so it
        /// can return false right after the setter stored true.
        /// </summary>
        public bool HasLocationAlertControl
        {
            get => hasLocationAlertControl && FCSEnabled && featureService.IsLocationAlertsEnabled();
            set
            {
                if (hasLocationAlertControl == value)
                {
                    return;
                }

                hasLocationAlertControl = value;
                RaisePropertyChanged(nameof(ShouldShowAlertActionButton));
                RaisePropertyChanged(nameof(HasLocationAlertControl));
            }
        }

        private CommandEx showIgnitionSecurityCommand;

        public CommandEx ShowIgnitionSecurityCommand
        {
            get => showIgnitionSecurityCommand;
            protected set
            {
                if (Equals(showIgnitionSecurityCommand, value))
                {
                    return;
                }

                showIgnitionSecurityCommand = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Runs as the action of ShowIgnitionSecurityCommand and passes the status read from the
        /// selected vehicle's connected data, which is null when there is no connected data.
        /// </summary>
        public async void ShowIgnitionSecurity()
        {
            try
            {
                await activeAlertStateService.ShowIgnitionSecurity(SelectedVehicle, VehicleIgnitionSecurityStatus);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Computed Properties

        /// <summary>
        /// False when there is no selected vehicle or connected data.
        /// </summary>
        public bool IsPluginDeviceDisconnected =>
            SelectedConnectedVehicleData?.IsPluginDeviceDisconnected ?? false;

        /// <summary>
        /// Needs alert control or a disconnected plugin device, plus: location services not
        /// disabled for the vehicle, alert permission in the security settings, and the
        /// subscription requirement. Null privacy settings count as not disabled; null security
        /// settings hide the button.
        /// </summary>
        public bool ShouldShowAlertActionButton =>
            (HasLocationAlertControl || IsPluginDeviceDisconnected)
            && SelectedVehiclePrivacySettings?.LocationServicesDisabled != true
            && SelectedConnectedVehicleData?.SecuritySettings?.HasLocationAlertPermissions == true
            && VehicleMeetsRideCommandPlusSubscriptionRequirements;

        public VehicleIgnitionSecurityStatus VehicleIgnitionSecurityStatus =>
            SelectedConnectedVehicleData?.IgnitionSecurityStatus;

        /// <summary>
        /// Automation id follows the same precedence as the alert text: disconnected device first,
        /// then an active alert, then the enabled flag.
        /// </summary>
        public string LocationAlertImageAutomationName
        {
            get
            {
                if (IsPluginDeviceDisconnected)
                {
                    return "imgPluginDisconnected";
                }

                if (CurrentLocationAlert != null)
                {
                    return "imgLocationAlertActive";
                }

                if (IsLocationAlertsEnabled)
                {
                    return "imgLocationAlertEnabled";
                }

                return "imgLocationAlertDisabled";
            }
        }

        public string LocationAlertImage => activeAlertStateService.GetAlertNotificationIcon(CurrentLocationAlert, SelectedVehicle);

        /// <summary>
        /// The short-circuit matters: IsLocationAlertsEnabled is only true when the connected data
        /// and its SecuritySettings are non-null, so the second operand cannot dereference null.
        /// </summary>
        public bool HasPendingLocationAlertSettingsChanges =>
            IsLocationAlertsEnabled && SelectedConnectedVehicleData.SecuritySettings.HasPendingSettingChange;

        #endregion

        /// <summary>
        /// The base Model holds the vehicle; a Model that is not a Vehicle reads as null.
        /// </summary>
        public Vehicle SelectedVehicle => Model as Vehicle;

        /// <summary>
        /// Garage and alert-service events are subscribed for the life of the instance; role policy
        /// updates are subscribed only while the drawer is visible, in ToggleModelVisibility.
        /// </summary>
        public VehicleLocationDrawerViewModel(IGarageService garageService, IAuthenticationService authenticationService, IUserDialogs dialogService, IConfigurationService configurationService, IExternalShareService shareService, IEventHub eventHub, ITopDrawerNavigationService topDrawerNavigationService, IFeatureService featureService, INavigationService navigationService, IConnectedVehicleSecuritySettingsService connectedVehicleSecuritySettingsService, IRolesService rolesService, IRideRecordingStateService rideRecordingStateService, IActiveAlertStateService activeAlertStateService, ILocationService locationService, IThreadInvocationHelper threadHelper,IXamarinEssentialsService xamarinEssentialsService, IFCSService fcsService, IGroupRideDeviceService groupRideDeviceService)
            : base(authenticationService, dialogService, configurationService, shareService, eventHub, topDrawerNavigationService, featureService, navigationService, threadHelper)
        {
            this.garageService = garageService;
            this.connectedVehicleSecuritySettingsService = connectedVehicleSecuritySettingsService;
            this.rolesService = rolesService;
            this.rideRecordingStateService = rideRecordingStateService;
            this.activeAlertStateService = activeAlertStateService;
            this.locationService = locationService;
            this.xamarinEssentialsService = xamarinEssentialsService;
            this.fcsService = fcsService;
            this.groupRideDeviceService = groupRideDeviceService;

            garageService.OnSelectedGarageMemberChanged += GarageService_OnSelectedGarageMemberChanged;

            activeAlertStateService.OnLocationAlertsSettingsChanged += ActiveAlertStateService_OnLocationAlertsSettingsChanged;

            activeAlertStateService.OnSelectedVehicleActiveAlertUpdated += ActiveAlertStateService_OnSelectedVehicleActiveAlertUpdated;

            // Any transition to a state other than Authenticated closes the drawer.
            authenticationStateChangedMessageToken = eventHub.SubscribeOnUiThread<AuthenticationStateChangedMessage>(msg =>
            {
                if (msg.NewAuthenticationState != AuthenticationState.Authenticated)
                {
                    CloseDrawerCommand.Execute(null);
                }
            });

            // Any privacy settings change closes the drawer; the message content is not inspected,
            // so changes for other vehicles close it too.
            privacySettingsChangedMessageSubscription = eventHub.SubscribeOnUiThread<VehiclePrivacySettingsChangedMessage>(msg =>
            {
                CloseDrawerCommand.Execute(null);
            });

            ShowIgnitionSecurityCommand = new CommandEx(ShowIgnitionSecurity);
        }

        /// <summary>
        /// A Guid is looked up in the garage, a Vehicle is used directly, and any other parameter,
        /// null included, falls back to the garage's selected member; if nothing resolves to a
        /// Vehicle, the method does nothing further.
        /// </summary>
        public override async Task OnNavigatedTo(object parameter)
        {
            Vehicle selectedVehicle;
            if (parameter is Guid vehicleGuid)
            {
                selectedVehicle = garageService.GetVehicleByGuid(vehicleGuid);
            }
            else if (parameter is Vehicle passedInVehicle)
            {
                selectedVehicle = passedInVehicle;
            }
            else
            {
                selectedVehicle = garageService.SelectedGarageMember as Vehicle ?? null;
            }

            ConnectedVehicleActiveAlert currentLocationAlert = null;

            if (selectedVehicle != null)
            {
                // Alert validation comes after SetSelectedVehicle because
                // ValidateAndSetCurrentLocationAlert clears any alert whose VIN differs from
                // SelectedVehicle.
                await SetProfileColorForVehicle(selectedVehicle.Vin);
                rideRecordingStateService.SelectRideByVin(selectedVehicle.Vin);
                App.Localytics.TagEvent(AnalyticsEventTags.VehicleLocator.TapVehicle);
                await SetSelectedVehicle(selectedVehicle);
                currentLocationAlert = activeAlertStateService.GetActiveAlertForVehicle(selectedVehicle);
                await ValidateAndSetCurrentLocationAlert(currentLocationAlert);
                try
                {
                    // The handler is attached on each navigation and detached in HandleDone; the
                    // compass is started only if not already monitoring, and a start failure is
                    // logged as a warning without ending navigation.
                    xamarinEssentialsService.CompassReadingChanged += Compass_ReadingChanged;
                    if (!xamarinEssentialsService.IsMonitoring)
                    {
                        xamarinEssentialsService.CompassStart(speed);
                    }
                }
                catch (Exception e)
                {
                    this.Log().Warn(e, "Failed to start compass from Xamarin essentials.");
                }
            }
        }

        /// <summary>
        /// Runs on the main thread. The vehicle counts as changed when exactly one of the old and
        /// new vehicles is null or their VINs differ, so the same VIN in a different object leaves
        /// Model and subscriptions untouched. The finally block recomputes FCSEnabled from the
        /// current Model whether or not anything changed or threw.
        /// </summary>
        protected async Task SetSelectedVehicle(Vehicle vehicle)
        {
            await threadHelper.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    try
                    {
                        bool vehicleChanged = false;

                        if ((null == vehicle && null != SelectedVehicle) || (null != vehicle && null == SelectedVehicle))
                        {
                            vehicleChanged = true;
                        }
                        else if (vehicle?.Vin != SelectedVehicle?.Vin)
                        {
                            vehicleChanged = true;
                        }

                        if (vehicleChanged)
                        {
                            // Model still holds the previous vehicle here, so this detaches from
                            // the old connected data before Model is replaced.
                            if ((Model as Vehicle)?.ConnectedVehicleData is INotifyPropertyChanged vehicleConnectedVehicleData)
                            {
                                vehicleConnectedVehicleData.PropertyChanged -= SelectedVehicleConnectedVehicleData_PropertyChanged;
                            }

                            if (vehicleSecuritySettings != null)
                            {
                                vehicleSecuritySettings.PropertyChanged -= VehicleSecuritySettings_PropertyChanged;
                            }

                            // VehicleIgnitionSecurityStatus still reads the old vehicle's data at
                            // this point, so the old status object is the one detached.
                            if (VehicleIgnitionSecurityStatus != null)
                            {
                                VehicleIgnitionSecurityStatus.PropertyChanged -= SelectedVehicleConnectedVehicleData_PropertyChanged;
                            }

                            if (vehicle != null)
                            {
                                if (vehicle.ConnectedVehicleData == null)
                                {
                                    // Gives the new vehicle connected data so the subscriptions
                                    // and property reads below have an object to work with.
                                    vehicle.ConnectedVehicleData = new ConnectedVehicleData();
                                }

                                // Model must be set before GetLocationAlertValues, which reads
                                // SelectedVehicle.
                                Model = vehicle;
                                
                                await GetLocationAlertValues();

                                // Read again after GetLocationAlertValues, which also assigns this
                                // field, so the subscription below targets the settings on the
                                // current connected data.
                                vehicleSecuritySettings = (SelectedConnectedVehicleData as ISecurityAwareConnectedData)?.SecuritySettings;

                                if (vehicle.ConnectedVehicleData is INotifyPropertyChanged connectedVehicleData)
                                {
                                    connectedVehicleData.PropertyChanged += SelectedVehicleConnectedVehicleData_PropertyChanged;
                                }

                                if (vehicleSecuritySettings != null)
                                {
                                    vehicleSecuritySettings.PropertyChanged += VehicleSecuritySettings_PropertyChanged;
                                }

                                if (VehicleIgnitionSecurityStatus != null)
                                {
                                    VehicleIgnitionSecurityStatus.PropertyChanged += SelectedVehicleConnectedVehicleData_PropertyChanged;
                                }
                            }
                            else
                            {
                                Model = null;
                            }

                            // Passing null makes the validation fetch the active alert itself when
                            // the new vehicle is not the garage selection, or clear the alert
                            // otherwise.
                            await ValidateAndSetCurrentLocationAlert(null);

                            RaiseIgnitionSecurityPropertyChanges();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                finally
                {
                    if (Model is Vehicle vehicleModel)
                    {
                        // Asks fcsService whether the LocationAlerts feature is on for this
                        // vehicle's model id.
                        var isEnabled = await fcsService.IsFeatureEnabledForModel(vehicleModel.ModelId, "LocationAlerts");
                        FCSEnabled = isEnabled;
                    }
                    else
                    {
                        FCSEnabled = false;
                    }
                }
            });
        }

        /// <summary>
        /// After the base toggles visibility, role policy updates are handled only while the drawer
        /// is visible, so GetLocationAlertValues does not rerun for a hidden drawer.
        /// </summary>
        protected override async Task ToggleModelVisibility()
        {
            await base.ToggleModelVisibility();

            if (IsDrawerVisible)
            {
                rolesService.OnVehiclePolicyUpdated += RolesService_OnVehiclePolicyUpdated;
            }
            else
            {
                rolesService.OnVehiclePolicyUpdated -= RolesService_OnVehiclePolicyUpdated;
            }
        }


        /// <summary>
        /// Clears the alert when no vehicle is selected, the alert's VIN differs, its type is
        /// unsupported, or the subscription requirement fails. With a null alert and a vehicle that
        /// is not the garage selection, the alert is fetched from the service. A geofence breach is
        /// kept only with more than one location; a bump alert is kept as is.
        /// </summary>
        protected async Task ValidateAndSetCurrentLocationAlert(ConnectedVehicleActiveAlert alert)
        {
            ConnectedVehicleActiveAlert newCurrentLocationAlert = null;

            bool mutexAcquired = false;

            try
            {
                mutexAcquired = await alertMutex.WaitAsync();
                
                if ((null == SelectedVehicle)
                    || (null != alert && alert.Vin != SelectedVehicle?.Vin)
                    || (null != alert &&  false == supportedNotificationTypes.Contains(alert.NotificationType.ToLower())
                    || false == VehicleMeetsRideCommandPlusSubscriptionRequirements))
                {
                    // The finally block still runs after this return and assigns
                    // newCurrentLocationAlert, still null, then raises the dependent
                    // notifications.
                    CurrentLocationAlert = null;
                    return;
                }

                if ((null == alert) && false == IsVehicleSelectedInGarage(SelectedVehicle))
                {
                    alert = activeAlertStateService.GetActiveAlertForVehicle(SelectedVehicle);
                }

                if (alert is null)
                {
                    CurrentLocationAlert = null;
                    return;
                }

                if (alert.NotificationType.IsEqualTo(NotificationTypeEnum.GeofenceBreach,
                    StringComparison.InvariantCultureIgnoreCase))
                {
                    // Null Locations makes the comparison false, so a geofence alert with no
                    // location list, zero or one location is dropped; two or more locations keep
                    // it.
                    if (alert.Locations?.Count() > 1)
                    {
                        newCurrentLocationAlert = alert;
                    }
                }
                else
                {
                    newCurrentLocationAlert = alert;
                }
            }
            finally
            {
                // The UI update is posted without awaiting, so the mutex is released before
                // CurrentLocationAlert actually changes.
                threadHelper.InvokeOnMainThreadAsync(() =>
                {
                    CurrentLocationAlert = newCurrentLocationAlert;
                    RaiseLocationAlertPropertyChanges();
                }).Forget();

                if (mutexAcquired)
                {
                    alertMutex.Release();
                }
            }
        }

        /// <summary>
        /// Removes the role and compass subscriptions added in ToggleModelVisibility and
        /// OnNavigatedTo, stops the compass if it is monitoring, then clears the ride selected by
        /// VIN in OnNavigatedTo.
        /// </summary>
        protected override async Task HandleDone()
        {
            App.Localytics.TagEvent(AnalyticsEventTags.VehicleLocator.CloseVehicleDrawer);

            rolesService.OnVehiclePolicyUpdated -= RolesService_OnVehiclePolicyUpdated;

            xamarinEssentialsService.CompassReadingChanged -= Compass_ReadingChanged;
            if (xamarinEssentialsService.IsMonitoring)
            {
                xamarinEssentialsService.CompassStop();
            }

            await rideRecordingStateService.ClearSelectedRide();
        }


        private async void ActiveAlertStateService_OnLocationAlertsSettingsChanged(object sender, Vehicle vehicle)
        {
            // Must check vehicle.Vin here instead of SelectedVehicle, as the selected garage member may not actually be changed as the user navigates the vehicles
            if (vehicle?.Vin == SelectedVehicle?.Vin) 
            {
                // Only the two properties that read alert settings are re-raised, on the main
                // thread.
                await threadHelper.InvokeOnMainThreadAsync(() =>
                {
                    RaisePropertyChanged(nameof(IsLocationAlertsEnabled));
                    RaisePropertyChanged(nameof(IsAlertToggleEnabled));
                });
            }
        }

        private async void ActiveAlertStateService_OnSelectedVehicleActiveAlertUpdated(object sender, ConnectedVehicleActiveAlert alert)
        {
            // Service-pushed alerts apply only while this drawer shows the garage's selected
            // vehicle; the validation still checks the alert's own VIN.
            if (IsVehicleSelectedInGarage(SelectedVehicle))
            {
                await threadHelper.InvokeOnMainThreadAsync(async () =>
                {
                    await ValidateAndSetCurrentLocationAlert(alert);
                });
            }
        }

        private async void GarageService_OnSelectedGarageMemberChanged(object sender, IGarageable e)
        {
            // A garage member that is not a Vehicle clears the selection. The trailing validation
            // with null runs even when SetSelectedVehicle already validated after a vehicle
            // change.
            await threadHelper.InvokeOnMainThreadAsync(async () =>
            {
                if (e is Vehicle newVehicle)
                {
                    await SetSelectedVehicle(newVehicle);
                }
                else
                {
                    await SetSelectedVehicle(null);
                    Console.WriteLine($"WARNING: {this}.SelectedVehicle only supports Vehicle objects!");
                }

                await ValidateAndSetCurrentLocationAlert(null);
            });
        }

        private async void RolesService_OnVehiclePolicyUpdated(object sender, VehiclePolicyContract e)
        {
            // A policy update can change the user's permissions, so the security settings are
            // fetched again and alert control recomputed.
            await threadHelper.InvokeOnMainThreadAsync(async () => { await GetLocationAlertValues(); });
        }

        /// <summary>
        /// Maps connected-data property names to the bindable properties computed from them:
        /// Locations and Address affect position text and rotation; plugin state and security
        /// settings affect alert state. On SecuritySettings the subscription moves to the new
        /// settings object. The ignition status object also routes its own events here, through the
        /// same name checks.
        /// </summary>
        private void SelectedVehicleConnectedVehicleData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            threadHelper.InvokeOnMainThreadAsync(() =>
            {
                if (e.PropertyName == nameof(ConnectedVehicleData.Locations) || e.PropertyName == nameof(ConnectedVehicleData.Address))
                {
                    RaisePropertyChanged(nameof(CurrentLocationAlert));
                    RaisePropertyChanged(nameof(GeoCode));
                    RaisePropertyChanged(nameof(DistanceToVehicle));
                    RaisePropertyChanged(nameof(DistanceTimeUpdate));
                    RaisePropertyChanged(nameof(Rotation));
                }
                else if (e.PropertyName == nameof(ConnectedVehicleData.IsPluginDeviceDisconnected))
                {
                    RaiseLocationAlertPropertyChanges();
                }
                else if (e.PropertyName == nameof(ConnectedVehicleData.SecuritySettings))
                {
                    if (vehicleSecuritySettings != null)
                    {
                        vehicleSecuritySettings.PropertyChanged -= VehicleSecuritySettings_PropertyChanged;
                    }

                    vehicleSecuritySettings = (SelectedConnectedVehicleData as ISecurityAwareConnectedData)?.SecuritySettings;
                    if (vehicleSecuritySettings != null)
                    {
                        vehicleSecuritySettings.PropertyChanged += VehicleSecuritySettings_PropertyChanged;
                    }

                    RaiseLocationAlertPropertyChanges();
                }
                else if (e.PropertyName == nameof(ConnectedVehicleData.IgnitionSecurityStatus))
                {
                    RaiseIgnitionSecurityPropertyChanges();
                }
            });
        }

        private void VehicleSecuritySettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            threadHelper.InvokeOnMainThreadAsync(() => 
            {
                // Any settings change re-raises the full set of alert-dependent properties on the
                // main thread.
                RaiseLocationAlertPropertyChanges();
            });
        }

        private async void Compass_ReadingChanged(object sender, CompassChangedEventArgs e)
        {
            await threadHelper.InvokeOnMainThreadAsync(() =>
            {
                try
                {
                    //This prevents a spam of the Compass sending important UI updates 20+ times a minute on iOS
                    //We were even seeing locking up issues on dropped data packages, so this should be nicer on the UI thread
                    if (lastCompassUpdateTimestamp.HasValue)
                    {
                        // Readings within 500 ms of the last applied one are dropped; for example
                        // readings at 0, 200 and 600 ms apply only the first and the last.
                        if (DateTime.UtcNow.Subtract(lastCompassUpdateTimestamp.Value).TotalMilliseconds < 500)
                        {
                            return;
                        }
                    }

                    lastCompassUpdateTimestamp = DateTime.UtcNow;

                    // A missing selected vehicle, vehicle location or phone location makes these
                    // reads throw; the catch logs the message at Info and Rotation keeps its
                    // previous value, while the timestamp has already been updated.
                    var location = SelectedVehicle.GetLastRecordedLocationIfExists();
                    var currentLocation = locationService.GetCurrentLocation();

                    Position position1 = new Position(location.Latitude, location.Longitude);
                    Position position2 = new Position(currentLocation.Latitude, currentLocation.Longitude);

                    // Bearing from the phone (position2) to the vehicle (position1), in 0..360
                    // degrees clockwise from north.
                    var differenceBetweenVehicleAndPhone = CalculateRhumbBearing(position2, position1);
                    // 360 minus the bearing, wrapped so a bearing of 0 gives 0 rather than 360.
                    double degreesToSubtract = (360 - differenceBetweenVehicleAndPhone) % 360;
                    
                    // Works out to bearing minus heading, modulo 360. Example: heading 30, bearing
                    // 90 gives degreesToSubtract 270 and rotation 360 - 30 - 270 = 60. The result
                    // is not normalized: heading 350 and bearing 10 give -340.
                    double calculatedNewRotation = 360 - e.Reading.HeadingMagneticNorth - degreesToSubtract;
                    
                    Rotation = calculatedNewRotation;
                }
                catch (Exception exc)
                {
                    this.Log().Info(exc.Message);
                }
            });
        }

        /// <summary>
        /// Three paths: a disconnected plugin device opens the subscription page, an active alert
        /// opens a popup, and otherwise location alerts are toggled, with alert properties
        /// re-raised only when the toggle reports success.
        /// </summary>
        private async Task ToggleLocationAlertAsync()
        {
            try
            {
                if (IsPluginDeviceDisconnected)
                {
                    await navigationService.NavigateTo<RideCommandPlusSubscriptionPageModel>();
                }
                else if (CurrentLocationAlert != null)
                {
                    // A null parameter set means no popup is shown.
                    NavigationParameters navigationParameters = activeAlertStateService.GetDefaultPopupNavigationParameters(CurrentLocationAlert, SelectedVehicle);

                    if (navigationParameters != null)
                    {
                        // A non-bump alert whose dismissal changes settings gets confirm and
                        // cancel commands. Confirm toggles location alerts for SelectedVehicle.
                        // Any other non-bump alert opens the popup without these commands.
                        if (CurrentLocationAlert.WillDismissalTriggerSettingChange && !CurrentLocationAlert.NotificationType.IsEqualTo(NotificationTypeEnum.BumpAlert,
                                StringComparison.InvariantCultureIgnoreCase))
                        {
                            navigationParameters.Add("ConfirmCommand", new CommandEx(async () =>
                            {
                                await threadHelper.InvokeOnMainThreadAsync(async () =>
                                {
                                    // The popup closes first, then alerts are toggled, then the
                                    // alert is revalidated with null so the drawer reflects the
                                    // new settings.
                                    await navigationService.PopPopupAsync();

                                    await activeAlertStateService.ToggleLocationAlerts(SelectedVehicle);

                                    await ValidateAndSetCurrentLocationAlert(null);
                                });
                            }));

                            navigationParameters.Add("CancelCommand", new CommandEx(async () => { await navigationService.PopPopupAsync(); }));
                        }
                        else if (CurrentLocationAlert.NotificationType.IsEqualTo(NotificationTypeEnum.BumpAlert, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // For a bump alert, confirm passes CurrentLocationAlert as it is when
                            // confirm runs, not when the popup opened, to DismissActiveAlert, then
                            // revalidates.
                            navigationParameters.Add("ConfirmCommand", new CommandEx(async () =>
                            {
                                await threadHelper.InvokeOnMainThreadAsync(async () =>
                                {
                                    await navigationService.PopPopupAsync();
                                    await activeAlertStateService.DismissActiveAlert(CurrentLocationAlert, true);

                                    await ValidateAndSetCurrentLocationAlert(null);
                                });
                            }));

                            navigationParameters.Add("CancelCommand", new CommandEx(async () => { await navigationService.PopPopupAsync(); }));
                        }

                        await navigationService.NavigateToPopup<RideCommandDefaultPopupPageModel>(navigationParameters);
                    }
                }
                else if (await activeAlertStateService.ToggleLocationAlerts(SelectedVehicle))
                {
                    RaiseLocationAlertPropertyChanges();
                }
            }
            catch (Exception e)
            {
                this.Log().Error(e);
            }
        }

        /// <summary>
        /// Refetches security settings for SelectedVehicle; null settings count as no permission.
        /// Only with effective control (permission, FCSEnabled and feature flag) are the toggle
        /// properties re-raised and the service's selected-vehicle alert validated. An exception is
        /// logged, and this method does not rethrow it.
        /// </summary>
        private async Task GetLocationAlertValues()
        {
            try
            {
                vehicleSecuritySettings = await connectedVehicleSecuritySettingsService.UpdateAndGetAsync(SelectedVehicle);
                HasLocationAlertControl = vehicleSecuritySettings?.HasLocationAlertPermissions == true;

                if (HasLocationAlertControl)
                {
                    RaisePropertyChanged(nameof(IsLocationAlertsEnabled));
                    RaisePropertyChanged(nameof(IsAlertToggleEnabled));
                    await ValidateAndSetCurrentLocationAlert(activeAlertStateService.SelectedVehicleActiveAlert);
                }
            }
            catch (Exception e)
            {
                this.Log().Error(e);
            }
        }

        /// <summary>
        /// Compares by VIN only; false when the garage selection is not a Vehicle.
        /// </summary>
        private bool IsVehicleSelectedInGarage(DalleVik.Portable.Models.Vehicle vehicle)
        {
            if (garageService.SelectedGarageMember is Vehicle selectedGarageVehicle)
            {
                return selectedGarageVehicle.Vin == vehicle?.Vin;
            }

            return false;
        }

        /// <summary>
        /// Re-raises every property that reads the vehicle, its connected data, security settings,
        /// alert or location, because those properties are computed on read and have no setters
        /// that notify.
        /// </summary>
        private void RaiseLocationAlertPropertyChanges()
        {
            RaisePropertyChanged(nameof(Model));
            RaisePropertyChanged(nameof(SelectedVehicle));
            RaisePropertyChanged(nameof(SelectedConnectedVehicleData));
            RaisePropertyChanged(nameof(VehicleIgnitionSecurityStatus));
            RaisePropertyChanged(nameof(IsPluginDeviceDisconnected));
            RaisePropertyChanged(nameof(CurrentLocationAlert));
            RaisePropertyChanged(nameof(CurrentLocationAlertText));
            RaisePropertyChanged(nameof(ShouldShowAlertActionButton));
            RaisePropertyChanged(nameof(LocationAlertImageAutomationName));
            RaisePropertyChanged(nameof(GeoCode));
            RaisePropertyChanged(nameof(DistanceToVehicle));
            RaisePropertyChanged(nameof(DistanceTimeUpdate));
            RaisePropertyChanged(nameof(IsLocationAlertsEnabled));
            RaisePropertyChanged(nameof(IsAlertToggleEnabled));
            RaisePropertyChanged(nameof(LocationAlertImage));
            RaisePropertyChanged(nameof(HasPendingLocationAlertSettingsChanges));
            RaisePropertyChanged(nameof(Rotation));
            RaisePropertyChanged(nameof(VehicleMeetsRideCommandPlusSubscriptionRequirements));
        }

        /// <summary>
        /// Starts from the blue default. For the ORV sku, the group ride device profile color
        /// replaces it only when a profile with a color exists; any other sku uses the primary app
        /// color. The result is posted to the UI thread without waiting.
        /// </summary>
        private async Task SetProfileColorForVehicle(string vin)
        {
            Color result = Color.FromHex(EntityColor.Blue.GetDisplayValue()); //Default to Blue app color
            
            //Pro App and Owner App both have different sources for the vehicle profile colors
            if (AppConfig.AppSku == AppSku.ORV)
            {
                var deviceProfile = await groupRideDeviceService.GetDeviceWithProfileAsync(vin);
                if (deviceProfile?.Profile != null)
                {
                    if (deviceProfile.Profile.Color.HasValue)
                        result = Color.FromHex(deviceProfile.Profile.Color.Value.ToColorString());
                }
            }
            else //typically for not logged in mode of vehicles from deeplink (no way to know which app this was passed in from yet)
            {
                result = ColorPalette.PrimaryAppColor;
            }
            //END Pro App / Owner app override for vehicle profile color

            threadHelper.BeginInvoke(() => { ProfileColor = result; });
        }

        /// <summary>
        /// Called after a vehicle change and when connected data reports a new
        /// IgnitionSecurityStatus.
        /// </summary>
        private void RaiseIgnitionSecurityPropertyChanges()
        {
            RaisePropertyChanged(nameof(VehicleIgnitionSecurityStatus));
            RaisePropertyChanged(nameof(VehicleMeetsRideCommandPlusSubscriptionRequirements));
        }
    }
}
