/*
 * Backs the home screen for the selected garage member, which may be a vehicle or a generator. It
 * exposes that member's gauges, telemetry timestamp text, ignition security state, remote wake
 * controls and an ordered list of home page cards to the view. The constructor subscribes to
 * garage, roles and alert service events and runs the selection handler once for whatever member
 * is already selected. The first navigation to the page (OnNavigatedTo, then Initialize)
 * subscribes to event hub messages and starts the cards. When the selection changes, policy and
 * telemetry are refreshed and PropertyChanged handlers are moved from the old member, its
 * connected vehicle data and its ignition security status object onto the new ones. Those handlers
 * re-raise bindable properties on the main thread and drive the ignition security dialogs and
 * toasts, using _lastCurrentGarageMember, prevIgnitionSecurityStatus and the pending-modal flags
 * as shared state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity;
using DalleVik.Portable.Models.ConnectedVehicle.RemoteOperations;
using DalleVik.Portable.Models.Gauge;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.ConnectedVehicle;
using DalleVik.Portable.Services.RideCommandPlus;
using RoleService.Contracts;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Login and sign-up commands come from the LoginPageModel base; IEnableLogger supplies the
    /// Splat this.Log() calls used for error logging throughout.
    /// </summary>
    public class HomePageModel : LoginPageModel, IEnableLogger
    {
        /// <summary>
        /// VehicleImageScale picks this value only when telemetry is enabled and the member has at
        /// least one gauge, otherwise the 1.0 scale below.
        /// </summary>
        public const double VehicleImageScaleWithTelemetry = 1.2;
        public const double VehicleImageScaleWithNoTelemetry = 1.0;
        /// <summary>
        /// Compared with the telemetry ignition status value in TimestampText; any other value, or
        /// a missing one, counts as the ignition not being on.
        /// </summary>
        public const string On = "ON";
        public const string Off = "OFF";
        private readonly INavigationService _navigationService;
        private readonly IActiveAlertStateService _activeAlertStateService;
        private readonly IThreadInvocationHelper _threadHelper;
        private readonly IGarageService _garageService;
        private readonly IRolesService _rolesService;
        private readonly IFeatureService _featureService;
        private readonly IAuthenticationService _authenticationService;
        private readonly IUserDialogs _userDialogs;
        private readonly IConnectedVehicleIgnitionSecurityService _ignitionSecurityService;
        private readonly IAuthStateService _authStateService;
        private readonly IFCSService _fcsService;
        private readonly IConnectedVehicleRemoteWakeService _remoteWakeService;
        private readonly IRcpSubscriptionService _rcpSubscriptionService;
        /// <summary>
        /// Holds the event hub subscription for authentication changes; SubscribeToMessages only
        /// subscribes while this is null, so repeated calls do not stack handlers.
        /// </summary>
        private object _authenticationChangedMessageToken;
        /// <summary>
        /// Kept so the generator-telemetry handler can unsubscribe itself after the first message
        /// it receives.
        /// </summary>
        private object _generatorTelemetryMessageToken;
        /// <summary>
        /// Serializes RefreshTelemetry: a tap while a refresh is running waits for the lock instead
        /// of starting a second overlapping telemetry update.
        /// </summary>
        private readonly SafeMutex _refreshTelemetryMutex = new SafeMutex();
        /// <summary>
        /// Collapses bursts of card visibility changes into one re-raise of HomePageCards and
        /// TimestampText, which runs on the main thread 30 ms after the last change.
        /// </summary>
        private Debouncer<bool> _homepageCardVisibilityUpdateDebouncer;
        /// <summary>
        /// Set by Initialize after the first navigation so message subscriptions and card
        /// initialization happen at most once per page model.
        /// </summary>
        private bool _hasStartupCompleted;
        /// <summary>
        /// The member seen by the previous selection event; its GuidKey decides whether a selection
        /// is really new, and its handlers are removed when it is replaced.
        /// </summary>
        private IGarageable _lastCurrentGarageMember = null;
        /// <summary>
        /// The ignition security status object that currently has the connected-data handler
        /// attached; the connected-data handler compares incoming status objects and values against
        /// it.
        /// </summary>
        private VehicleIgnitionSecurityStatus prevIgnitionSecurityStatus;

        private bool _isRefreshing;
        private bool _isDisplayRefresh;
        /// <summary>
        /// Null when there is no authenticated user or that user has no profile; UserIsOwner passes
        /// whatever this yields to IsUserOwner.
        /// </summary>
        private string _riderId => this._authStateService.CurrentAuthenticatedUser?.Profile?.RiderId;

        /// <summary>
        /// Besides driving the refresh indicator, this flag makes ShowIgnitionSecurity ignore taps
        /// while a telemetry refresh or another ignition security dialog is in progress.
        /// </summary>
        public bool IsRefreshing
        {
            get
            {
                return this._isRefreshing;
            }

            set
            {
                if (this._isRefreshing == value)
                {
                    return;
                }

                this._isRefreshing = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Controls whether the refresh control is offered; it is cleared while a refresh or
        /// ignition security dialog runs and restored afterwards, and policy validation turns it
        /// off when telemetry is hidden.
        /// </summary>
        public bool IsDisplayRefresh
        {
            get
            {
                return this._isDisplayRefresh;
            }

            set
            {
                if (this._isDisplayRefresh == value)
                {
                    return;
                }

                this._isDisplayRefresh = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Null when logged out, when nothing is selected or when the member's connected data is
        /// some other type.
        /// </summary>
        public ConnectedVehicleData ConnectedData => this.CurrentGarageMember?.ConnectedDataProperties as ConnectedVehicleData;

        /// <summary>
        /// Evaluated by the remote wake service on every read; it is re-raised from
        /// NotifyGarageMemberPropertiesChanged rather than tracked as state here.
        /// </summary>
        public bool IsWakeIconVisible => this._remoteWakeService.IsRemoteWakeAvailable(this.CurrentGarageMember);

        private double _wakeIconOpacity = 1;

        /// <summary>
        /// RequestWake dims this to 0.5 while a wake request is outstanding and restores it to 1 in
        /// its finally block.
        /// </summary>
        public double WakeIconOpacity
        {
            get
            {
                return this._wakeIconOpacity;
            }

            set
            {
                if (this._wakeIconOpacity == value)
                {
                    return;
                }

                this._wakeIconOpacity = value;
                this.RaisePropertyChanged();
            }
        }

        private string _wakeText;

        /// <summary>
        /// Switches between the idle and in-progress wake strings; the ordinal comparison avoids
        /// raising a change when the same text is assigned again.
        /// </summary>
        public string WakeText
        {
            get
            {
                return this._wakeText;
            }

            set
            {
                if (string.Equals(this._wakeText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._wakeText = value;
                this.RaisePropertyChanged();
            }
        }

        private bool _iswakeTextVisible;

        public bool IsWakeTextVisible
        {
            get
            {
                return this._iswakeTextVisible;
            }

            set
            {
                if (this._iswakeTextVisible == value)
                {
                    return;
                }

                this._iswakeTextVisible = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// False whenever the user is logged out, even if the alert service still holds alerts for
        /// other vehicles.
        /// </summary>
        public bool OtherVehiclesHaveActiveAlerts => this.IsLoggedIn && this._activeAlertStateService.OtherVehiclesWithActiveAlerts.Any();

        public bool IsIgnitionSecurityEnabled => this._featureService.IsIgnitionSecurityEnabled();

        /// <summary>
        /// Visible only when the feature flag is on, a status exists, the current user owns the
        /// member and the status is not NotAvailable. Reading this getter in that case also forces
        /// IsTelemetryEnabled on, which in turn raises VehicleImageScale, GaugeConfiguration and
        /// TimestampText.
        /// </summary>
        public bool IsIgnitionSecurityVisible
        {
            get
            {
                var isIgnitionSecurityVisible = false;
                if (this.IsIgnitionSecurityEnabled && this.VehicleIgnitionSecurityStatus != null && this.UserIsOwner &&
                    this.VehicleIgnitionSecurityStatus.Status != IgnitionSecurityStatus.NotAvailable)
                {
                    this.IsTelemetryEnabled = true; // In case someone just upgrade firmware to support IgnitionSecurity and dont hav a telemetry configured.
                    isIgnitionSecurityVisible = true;
                }

                return isIgnitionSecurityVisible;
            }
        }

        private bool _isRemoteEnabled = false;
        /// <summary>
        /// Written by ShowIgnitionSecurityButton from the ignition security service's remote
        /// eligibility check for the current VIN.
        /// </summary>
        public bool IsRemoteEnabled
        {
            get
            {
                return this._isRemoteEnabled;
            }

            set
            {
                if (this._isRemoteEnabled == value)
                {
                    return;
                }

                this._isRemoteEnabled = value;
                this.RaisePropertyChanged();
            }
        }

        private bool _isIgnitionSecurityShowButton = false;
        /// <summary>
        /// Result computed by ShowIgnitionSecurityButton; false when remote eligibility or the
        /// model feature check fails, or when subscriptions are enforced and the vehicle has no
        /// valid subscription.
        /// </summary>
        public bool IsIgnitionSecurityShowButton
        {
            get
            {
                return this._isIgnitionSecurityShowButton;
            }

            set
            {
                if (this._isIgnitionSecurityShowButton == value)
                {
                    return;
                }

                this._isIgnitionSecurityShowButton = value;
                this.RaisePropertyChanged();
            }
        }

        private bool _isFcsEnabledIgnitionSecurity = false;
        /// <summary>
        /// Written by ShowIgnitionSecurityButton from the FCS model-feature lookup for the
        /// vehicle's ModelId.
        /// </summary>
        public bool IsFcsEnabledIgnitionSecurity
        {
            get
            {
                return this._isFcsEnabledIgnitionSecurity;
            }

            set
            {
                if (this._isFcsEnabledIgnitionSecurity == value)
                {
                    return;
                }

                this._isFcsEnabledIgnitionSecurity = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Reads the garage service's selection directly rather than CurrentGarageMember, so unlike
        /// most properties here it does not go null on logout. It is null when the feature flag is
        /// off, the member is not a Vehicle or the vehicle has no status.
        /// </summary>
        public VehicleIgnitionSecurityStatus VehicleIgnitionSecurityStatus
        {
            get
            {
                VehicleIgnitionSecurityStatus result = null;

                if (this.IsIgnitionSecurityEnabled)
                {
                    if (this._garageService.SelectedGarageMember is Vehicle vehicle)
                    {
                        if (vehicle.ConnectedVehicleData?.IgnitionSecurityStatus != null)
                        {
                            result = vehicle.ConnectedVehicleData.IgnitionSecurityStatus;
                        }
                    }
                }

                return result;
            }
        }

        private bool _showIgnitionSecurityPendingModal;

        /// <summary>
        /// Set when a PendingOn or PendingOff status arrives; a later settled status, or the
        /// delayed callback after a pending status, clears it and shows the status dialog.
        /// </summary>
        public bool ShowIgnitionSecurityPendingModal
        {
            get
            {
                return this._showIgnitionSecurityPendingModal;
            }

            protected set
            {
                if (this._showIgnitionSecurityPendingModal == value)
                {
                    return;
                }

                this._showIgnitionSecurityPendingModal = value;
                this.RaisePropertyChanged();
            }
        }

        private bool _hasIgnitionSecurityInitilized;

        /// <summary>
        /// Stays false until the first settled status transition has been processed, so the On/Off
        /// toasts are suppressed for the status the app sees at launch.
        /// </summary>
        public bool HasIgnitionSecurityInitilized
        {
            get
            {
                return this._hasIgnitionSecurityInitilized;
            }

            protected set
            {
                if (this._hasIgnitionSecurityInitilized == value)
                {
                    return;
                }

                this._hasIgnitionSecurityInitilized = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Set on a settled On or Off status that arrives before the first settled status has been
        /// handled, so the status dialog shows once at launch; cleared when that dialog is shown.
        /// </summary>
        private bool _showPendingModalAppLaunch = false;

        public bool ShowPendingModalAppLaunch
        {
            get
            {
                return this._showPendingModalAppLaunch;
            }

            set
            {
                if (this._showPendingModalAppLaunch == value)
                {
                    return;
                }

                this._showPendingModalAppLaunch = value;
                this.RaisePropertyChanged();
            }
        }

        public string PrimaryImageUrl => CurrentGarageMember?.PrimaryImageUrl;

        /// <summary>
        /// Null while logged out, which makes every property derived from it (gauges, timestamp,
        /// ownership, buttons) fall back to its logged-out value.
        /// </summary>
        public IGarageable CurrentGarageMember
        {
            get
            {
                if (!this.IsLoggedIn)
                {
                    return null;
                }

                return this._garageService.SelectedGarageMember;
            }
        }

        /// <summary>
        /// False when nothing is selected or the member's connected data does not implement
        /// ISecurityAwareConnectedData; otherwise the connected data decides ownership from the
        /// rider id.
        /// </summary>
        public bool UserIsOwner
        {
            get
            {
                var connectedData = this.CurrentGarageMember?.ConnectedDataProperties as ISecurityAwareConnectedData;
                return connectedData?.IsUserOwner(this._riderId) ?? false;
            }
        }

        private bool _hasSynced;

        public bool HasSynced
        {
            get
            {
                return this._hasSynced;
            }

            protected set
            {
                if (_hasSynced == value)
                {
                    return;
                }

                _hasSynced = value;
                this.RaisePropertyChanged();
            }
        }

        public bool IsLoggedIn => this._authStateService.CurrentState == AuthenticationState.Authenticated;

        private bool _isTelemetryEnabled;

        /// <summary>
        /// Gauge display, image scale and timestamp text all depend on this, so the setter raises
        /// them alongside itself.
        /// </summary>
        public bool IsTelemetryEnabled
        {
            get
            {
                return this._isTelemetryEnabled;
            }

            set
            {
                if (this._isTelemetryEnabled == value)
                {
                    return;
                }

                this._isTelemetryEnabled = value;
                this.RaisePropertyChanged(() => this.VehicleImageScale);
                this.RaisePropertyChanged(() => this.GaugeConfiguration);
                this.RaisePropertyChanged(() => this.TimestampText);
                this.RaisePropertyChanged();
            }
        }

        private bool _showAnimation;

        /// <summary>
        /// True while the selection handler is processing a member with a new GuidKey, and cleared
        /// at the end of that handler and in NotifyGarageMemberPropertiesChanged; it also feeds
        /// ShouldShowAddVehicleButton.
        /// </summary>
        public bool ShowAnimation
        {
            get
            {
                return this._showAnimation;
            }

            set
            {
                if (this._showAnimation == value)
                {
                    return;
                }

                this._showAnimation = value;
                this.RaisePropertyChanged(() => this.ShouldShowAddVehicleButton);
                this.RaisePropertyChanged( );
            }
        }

        /// <summary>
        /// Examples: logged out gives true whatever is selected; logged in with no member and no
        /// animation gives true; logged in while a newly selected member is still animating gives
        /// false.
        /// </summary>
        public bool ShouldShowAddVehicleButton => (!this.ShowAnimation && this.CurrentGarageMember == null) || !this.IsLoggedIn;
        public bool ShouldShowAllVehiclesButton => this.CurrentGarageMember != null && this.IsLoggedIn;

        private IEnumerable<IHomePageCard> _availableHomePageCardModels = Enumerable.Empty<IHomePageCard>();

        /// <summary>
        /// Filters to visible cards and sorts by OrderIndex into a fresh list on every read, so the
        /// view only sees a reorder or visibility change after HomePageCards is raised again.
        /// </summary>
        public IEnumerable<IHomePageCard> HomePageCards => 
            this.AvailableHomePageCardModels?.Where(x => x.IsVisible).OrderBy(a => a.OrderIndex).ToList() ?? Enumerable.Empty<IHomePageCard>();

        public IEnumerable<IHomePageCard> AvailableHomePageCardModels
        {
            get
            {
                return this._availableHomePageCardModels;
            }

            set
            {
                // Equals on two List instances compares references, so assigning a new list with
                // the same cards still replaces it and raises both properties.
                if (Equals(this.AvailableHomePageCardModels, value))
                {
                    return;
                }

                this._availableHomePageCardModels = value;
                this.RaisePropertyChanged(() => this.HomePageCards);
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Example: telemetry enabled with 4 gauges gives 1.2; telemetry enabled with a null or
        /// empty gauge configuration gives 1.0, because the lifted comparison against 0 is false.
        /// </summary>
        public double VehicleImageScale =>
            this.IsTelemetryEnabled && this.CurrentGarageMember?.GaugeConfiguration?.Count > 0 ?
                VehicleImageScaleWithTelemetry : VehicleImageScaleWithNoTelemetry;

        /// <summary>
        /// Vehicles hide their gauges while telemetry is disabled; other members, such as
        /// generators, always return their configuration, and null is returned when nothing is
        /// selected.
        /// </summary>
        public GaugeConfiguration GaugeConfiguration
        {
            get
            {
                if (!this.IsTelemetryEnabled && this.CurrentGarageMember is Vehicle)
                {
                    return null;
                }

                return this.CurrentGarageMember?.GaugeConfiguration;
            }
        }

        /// <summary>
        /// For vehicles it chooses between a pairing hint, nothing, or the time of the newest
        /// non-DTC gauge reading; for other members it formats the connected data timestamp only
        /// when it is not stale.
        /// </summary>
        public string TimestampText
        {
            get
            {
                if (this.CurrentGarageMember == null)
                {
                    return string.Empty;
                }

                if (this.CurrentGarageMember is Vehicle vehicle)
                {
                    // Reached only for a vehicle that has never reported a telemetry timestamp and
                    // is not connected equipment; model years 2017 to 2019 then get the pairing
                    // message, and 2016 or earlier get no text.
                    if (vehicle?.ConnectedVehicleData?.TelemetryTimeStamp is null && vehicle?.IsConnectedEquipment != true)
                    {
                        if (vehicle?.ModelYear >= 2017 && this.CurrentGarageMember?.ModelYear <= 2019)
                        {
                            return StringResources.HomePagePairViaBluetoothMessage;
                        }

                        if (vehicle?.ModelYear <= 2016)
                        {
                            return string.Empty;
                        }
                    }

                    // Picks the most recent non-DTC reading from the latest timestamp group; null
                    // when the configuration or the group is missing or holds only DTC values.
                    var newestGaugeValue = this.CurrentGarageMember?.GaugeConfiguration
                        ?.GroupByTimestampLatest?.GaugeValues
                        .OrderByDescending(v => v.Timestamp)
                        .Where(v => v.GaugeType != GaugeType.DtcCode).FirstOrDefault();

                    // Picks the earliest non-DTC reading from the other timestamp group, again
                    // null when that group is absent.
                    var oldestGaugeValue = this.CurrentGarageMember?.GaugeConfiguration
                    ?.GroupByTimestampOther?.GaugeValues
                    .OrderBy(v => v.Timestamp)
                    .Where(v => v.GaugeType != GaugeType.DtcCode).FirstOrDefault();

                    // The converter is built with the updated-text resource so the returned string
                    // carries that prefix for the elapsed time it formats.
                    var timeElapsedConverter = new TimeElapsedConverter(StringResources.UpdatedText, "");

                    // If ConnectedVehicleData, Telemetry or IgnitionStatus is missing, the
                    // ignition counts as not on. Both branches display the newest reading's
                    // time.
                    if (vehicle.ConnectedVehicleData?.Telemetry?.IgnitionStatus?.Value != HomePageModel.On
                        && (newestGaugeValue?.Timestamp == oldestGaugeValue?.Timestamp || oldestGaugeValue is null))
                    {
                        return (string)timeElapsedConverter.Convert(newestGaugeValue?.Timestamp, typeof(string), null, null);
                    }

                    string newestDisplayString = (string)timeElapsedConverter.Convert(newestGaugeValue?.Timestamp, typeof(string), null, null);
                    string oldestDisplayString = (string)timeElapsedConverter.Convert(oldestGaugeValue?.Timestamp, typeof(string), null, null);

                    // A null result from the converter is turned into an empty string so the
                    // binding never receives null.
                    return newestDisplayString ?? "";
                }
                else if (this.CurrentGarageMember.ConnectedDataProperties != null)
                {
                    var timestamp = CurrentGarageMember.ConnectedDataProperties.TelemetryTimeStamp;
                    // A timestamp that DataIsStale reports as stale falls through to the empty
                    // string below.
                    if (!timestamp.DataIsStale())
                    {
                        return (string)new TimeElapsedConverter().Convert(
                            timestamp, typeof(string), null, null);
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Switches the image background between pink and transparent by feature flag.
        /// </summary>
        public Color VehicleImageBackgroundColor => this._featureService.IsVehicleImageBackgroundEnabled() ? Color.Pink : Color.Transparent;

        /// <summary>
        /// IND and SLG SKUs have their own guest message; every other SKU gets the ORV text.
        /// </summary>
        public string HomePageGuestMessage
        {
            get
            {
                if (AppConfig.AppSku == AppSku.IND)
                {
                    return StringResources.HomePageGuestMessageIND;
                }
                else if (AppConfig.AppSku == AppSku.SLG)
                {
                    return StringResources.HomePageGuestMessageSLG;
                }

                return StringResources.HomePageGuestMessageORV;
            }
        }

        /// <summary>
        /// The IND and SLG labels are upper-cased; the generic vehicle-or-device label keeps the
        /// resource's casing.
        /// </summary>
        public string AddVehicleLabel
        {
            get
            {
                if (AppConfig.AppSku == AppSku.IND)
                {
                    return String.Format(StringResources.HomePageAddVehicleLabel, StringResources.Bike).ToUpper();
                }

                if (AppConfig.AppSku == AppSku.SLG)
                {
                    return String.Format(StringResources.HomePageAddVehicleLabel, StringResources.Slingshot).ToUpper();
                }

                return String.Format(StringResources.HomePageAddVehicleLabel, StringResources.VehicleOrConnectedDevice);
            }
        }

        public AppSku AppSku => AppConfig.AppSku;

        /// <summary>
        /// Only userDialogs is null-checked; the other services are stored as given. Service events
        /// are hooked, commands created and cards copied before the final call, so that call can
        /// run the full selection handler against the already selected member.
        /// </summary>
        public HomePageModel(
            IActiveAlertStateService activeAlertStateService,
            IThreadInvocationHelper threadHelper,
            IGarageService garageService,
            IRolesService rolesService,
            IEventHub eventHub,
            INavigationService navigationService,
            IFeatureService featureService,
            IAuthenticationService authenticationService,
            IEnumerable<IHomePageCard> availableHomePageCards,
            IConnectedVehicleIgnitionSecurityService ignitionSecurityService,
            IUserDialogs userDialogs,
            IAuthStateService authStateService,
            IFCSService fcsService,
            IConnectedVehicleRemoteWakeService remoteWakeService,
            IRcpSubscriptionService rcpSubscriptionService)
            : base(authenticationService, eventHub)
        {
            this._activeAlertStateService = activeAlertStateService;
            this._threadHelper = threadHelper;
            this._garageService = garageService;
            this._rolesService = rolesService;
            this._navigationService = navigationService;
            this._featureService = featureService;
            this._authenticationService = authenticationService;
            // Throws ArgumentNullException at construction rather than failing later when a
            // loading indicator or toast is shown.
            this._userDialogs = userDialogs ?? throw new ArgumentNullException(nameof(userDialogs));
            this._ignitionSecurityService = ignitionSecurityService;
            this._authStateService = authStateService;
            this._fcsService = fcsService;
            this._remoteWakeService = remoteWakeService;
            this._rcpSubscriptionService = rcpSubscriptionService;
            
            garageService.OnSelectedGarageMemberChanged += GarageService_OnSelectedGarageMemberChanged;
            garageService.OnGarageMembersChanged += this.GarageService_OnGarageMembersChanged;

            rolesService.OnVehiclePolicyUpdated += this.RolesService_OnVehiclePolicyUpdated;

            activeAlertStateService.OnActiveAlertsUpdated += this.OnActiveAlertsUpdated;

            this.AddVehicleCommand = new CommandEx(this.AddVehicle);
            this.MoreGaugeTappedCommand = new CommandEx(this.MoreGaugeTapped);
            this.GaugeTappedCommand = new CommandEx(
                args => this.OnGaugeTappedCommandAsync(args as IGaugeValues));
            this.ShowVehicleSelectionCommand = new CommandEx(this.ShowVehicleSelectionAsync);
            this.ShowSelectedVehicleCommand = new CommandEx(this.ShowSelectedVehicleAsync);
            this.ToggleGeneratorPowerCommand = new CommandEx(this.ToggleGeneratorPower);
            this.RefreshTelemetryCommand = new CommandEx(this.RefreshTelemetry);
            this.ShowIgnitionSecurityCommand = new CommandEx(this.ShowIgnitionSecurity);
            this.WakeText = StringResources.RemoteWakeText;

            this.WakeCommand = new CommandEx(this.RequestWake);

            // Copies the injected sequence into a list so HomePageCards and
            // InitializeHomePageCardModels enumerate the same card instances every time.
            this.AvailableHomePageCardModels = new List<IHomePageCard>(availableHomePageCards);

            // The callback re-raises the card list and timestamp text, 30 ms after the last
            // visibility change, on the thread helper's main thread.
            this._homepageCardVisibilityUpdateDebouncer = new Debouncer<bool>(
                val =>
                {
                    this.RaisePropertyChanged(() => this.HomePageCards);    // Refresh card order due to a visibility change.
                    this.RaisePropertyChanged(() => this.TimestampText);
                },
                milliseconds: 30,
                mainThread: threadHelper
            );

            // The handler is async void and is not awaited, so the constructor returns before
            // policy validation and telemetry fetching for the initial member finish.
            this.GarageService_OnSelectedGarageMemberChanged(this, garageService.SelectedGarageMember);
        }

        /// <summary>
        /// Locks the page to portrait first, then runs OnAppearing on every card that implements
        /// IPageLifecycleAware concurrently and waits for all of them.
        /// </summary>
        public override async Task OnAppearing()
        {
            this.eventHub.Publish(new LockOrientationMessage(DisplayOrientation.Portrait));


            var pageLifeCycleAwareCardModels = this.AvailableHomePageCardModels?.OfType<IPageLifecycleAware>().ToList();

            if (pageLifeCycleAwareCardModels != null && pageLifeCycleAwareCardModels.Any())
            {
                await Task.WhenAll(pageLifeCycleAwareCardModels.Select(cm => cm.OnAppearing()));
            }
        }

        /// <summary>
        /// Unlocks orientation and returns at once; card OnDisappearing calls run together on a
        /// background thread that the page does not wait for.
        /// </summary>
        public override Task OnDisappearing()
        {
            this.eventHub.Publish(new UnlockOrientationMessage());

            var pageLifeCycleAwareCardModels = this.AvailableHomePageCardModels?.OfType<IPageLifecycleAware>().ToList();

            if (pageLifeCycleAwareCardModels?.Any() == true)
            {
                TaskExtensions.Forget(this._threadHelper.InvokeOnBackgroundThread(async () =>
                {
                    await Task.WhenAll(pageLifeCycleAwareCardModels.Select(cm => cm.OnDisappearing()));
                }));
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Called on every navigation to the page but only does work the first time, guarded by
        /// _hasStartupCompleted.
        /// </summary>
        private void Initialize()
        {
            if (!this._hasStartupCompleted)
            {
                this.SubscribeToMessages();

                this.InitializeHomePageCardModels();

                this._hasStartupCompleted = true;
            }
        }

        /// <summary>
        /// Handlers are attached before initialization starts so that order or visibility changes
        /// made during InitializeAsync reach the page. All cards then initialize in parallel on a
        /// background thread, and this method does not wait for them.
        /// </summary>
        private void InitializeHomePageCardModels()
        {
            if (this.AvailableHomePageCardModels?.Any() == true)
            {
                foreach (var cardModel in this.AvailableHomePageCardModels)
                {
                    cardModel.PropertyChanged += this.AvailHomePageCard_PropertyChanged;
                }

                TaskExtensions.Forget(this._threadHelper.InvokeOnBackgroundThread(async () =>
                {
                    await Task.WhenAll(this.AvailableHomePageCardModels.Select(x => x.InitializeAsync()));
                }));
            }
        }

        /// <summary>
        /// An OrderIndex or IsVisible change re-raises HomePageCards on the main thread right away.
        /// A visibility change also goes through the debouncer, which raises the list again
        /// together with TimestampText once changes stop.
        /// </summary>
        private void AvailHomePageCard_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IHomePageCard.OrderIndex) || e.PropertyName == nameof(IHomePageCard.IsVisible))
            {
                TaskExtensions.Forget(this._threadHelper.InvokeOnMainThreadAsync(() =>
                {
                    this.RaisePropertyChanged(nameof(this.HomePageCards));
                }));

                if (e.PropertyName == nameof(IHomePageCard.IsVisible))
                {
                    this._homepageCardVisibilityUpdateDebouncer.Invoke(true);
                }
            }
        }

        /// <summary>
        /// A new command is built on each read; after the base login finishes it re-raises the
        /// login-dependent properties, which the base command alone does not do here.
        /// </summary>
        public override CommandEx LoginCommand => new CommandEx(
            async () =>
            {
                await base.LoginCommand.ExecuteAsync(null);
                this.RaisePropertyChanged(nameof(this.IsLoggedIn));
                this.RaisePropertyChanged(() => this.ShouldShowAddVehicleButton);
                this.RaisePropertyChanged(() => this.ShouldShowAllVehiclesButton);
            });

        /// <summary>
        /// Runs the base sign-up command, then navigates back from this page once sign-up has
        /// finished.
        /// </summary>
        public CommandEx HomePageSignUpCommand => new CommandEx(
            async () =>
            {
                await this.SignUpCommand.ExecuteAsync(null);
                await this.GoBack(false);
            });

        private CommandEx _addVehicleCommand;

        public CommandEx AddVehicleCommand
        {
            get
            {
                return this._addVehicleCommand;
            }

            protected set
            {
                if (Equals(this._addVehicleCommand, value))
                {
                    return;
                }

                this._addVehicleCommand = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Authenticated users get the add-vehicle flow as a modal tagged with this page model's
        /// name; anyone else is sent through the base login command, without the property re-raises
        /// of this class's LoginCommand.
        /// </summary>
        public async void AddVehicle()
        {
            if (this._authenticationService.IsUserAuthenticated)
            {
                App.Localytics.TagEvent(AnalyticsEventTags.HomePage.TapAddBike);
                var navParamaters = new NavigationParameters
                {
                    { "FromPageModelType", "HomePageModel" }
                };
                await this._navigationService.NavigateToModal<AddVehicleStartPageModel>(navParamaters);
            }
            else
            {
                await base.LoginCommand.ExecuteAsync(null);
            }
        }

        private CommandEx _moreGaugeTappedCommand;

        public CommandEx MoreGaugeTappedCommand
        {
            get
            {
                return this._moreGaugeTappedCommand;
            }

            protected set
            {
                if (Equals(this._moreGaugeTappedCommand, value))
                {
                    return;
                }

                this._moreGaugeTappedCommand = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Records the tap with the analytics service and opens the additional vehicle health page
        /// without awaiting the navigation.
        /// </summary>
        public void MoreGaugeTapped()
        {
            App.Localytics.TagEvent(AnalyticsEventTags.HomePage.TapMoreTelemetry);
            this._navigationService.NavigateTo<AdditionalVehicleHealthPageModel>();
        }

        public CommandEx GaugeTappedCommand { get; }
        /// <summary>
        /// Null arguments, including a parameter that is not IGaugeValues, are ignored. DTC taps
        /// navigate only for a vehicle whose VIN has the view_vehicle_diagnostic permission, so on
        /// any other member they only record analytics. NextService opens maintenance and every
        /// other gauge type opens vehicle health.
        /// </summary>
        public async Task OnGaugeTappedCommandAsync(IGaugeValues gaugeValues)
        {
            if (gaugeValues == null)
            {
                return;
            }

            switch (gaugeValues.GaugeType)
            {
                case GaugeType.DtcCode:
                    App.Localytics.TagEvent(AnalyticsEventTags.HomePage.TapDTC);
                    if (this.CurrentGarageMember is Vehicle vehicle)
                    {
                        if (await this._rolesService.HasPermissionAsync(vehicle.Vin, "view_vehicle_diagnostic", false))
                        {
                            await this._navigationService.NavigateTo<DiagnosticCodesListPageModel>();
                        }
                    }

                    break;
                case GaugeType.NextService:
                    App.Localytics.TagEvent(AnalyticsEventTags.HomePage.TapNextService);
                    App.Localytics.TagEvent(AnalyticsEventTags.MaintentanceReminders.HomeGaugeTapped);
                    await this._navigationService.NavigateTo<UpcomingMaintPageModel>();
                    break;
                default:
                    await this._navigationService.NavigateTo<AdditionalVehicleHealthPageModel>();
                    break;
            }
        }

        private CommandEx _showVehicleSelectionCommand;

        public CommandEx ShowVehicleSelectionCommand
        {
            get
            {
                return this._showVehicleSelectionCommand;
            }

            protected set
            {
                if (Equals(this._showVehicleSelectionCommand, value))
                {
                    return;
                }

                this._showVehicleSelectionCommand = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Opens the garage list as a modal and passes the HomePageModel type so the list knows
        /// which page opened it.
        /// </summary>
        public async Task ShowVehicleSelectionAsync(object arg)
        {
            App.Localytics.TagEvent(AnalyticsEventTags.HomePage.TapVehicleSelection);
            await this._navigationService.NavigateToModal<GarageListPageModel>(new NavigationParameters()
            {
                {"IsPresentedModally" , true },
                {"FromPageModelType", typeof(HomePageModel) }
            });
        }

        private CommandEx _showSelectedVehicleCommand;

        public CommandEx ShowSelectedVehicleCommand
        {
            get
            {
                return this._showSelectedVehicleCommand;
            }

            protected set
            {
                if (Equals(this._showSelectedVehicleCommand, value))
                {
                    return;
                }

                this._showSelectedVehicleCommand = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Pops the current modal before pushing the garage home page non-modally, with a loading
        /// indicator shown throughout. A failed navigation result goes to HandleNavigationError, a
        /// thrown exception is only logged at Info level, and the indicator is always hidden in
        /// finally.
        /// </summary>
        public async Task ShowSelectedVehicleAsync(object arg)
        {
            INavigationResult result = null;

            try
            {
                this._userDialogs.ShowLoading(StringResources.LoadingVehicleDetails);

                var navParams = new NavigationParameters
                {
                    { "IsPresentedModally", false }
                };

                await this._navigationService.PopModal();

                result = await this._navigationService.NavigateTo<GarageHomePageModel>(navParams);

                if (!result.Success)
                {
                    await this.HandleNavigationError(null, null, result.Exception);
                }
            }
            catch (Exception ex)
            {
                this.Log().Info(ex, "Error navigation to GarageHomePageModel");
            }
            finally
            {
                this._userDialogs.HideLoading();
            }
        }

        private CommandEx _refreshTelemetryCommand;

        public CommandEx RefreshTelemetryCommand
        {
            get
            {
                return this._refreshTelemetryCommand;
            }

            protected set
            {
                if (Equals(this._refreshTelemetryCommand, value))
                {
                    return;
                }

                this._refreshTelemetryCommand = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Fetches fresh telemetry for the current member under the mutex. If the wait reports a
        /// deadlock the update is skipped, but the finally block still resets the refresh flags and
        /// re-raises gauges and timestamp. The lock is released only when it was actually acquired.
        /// </summary>
        public async void RefreshTelemetry()
        {
            var isLocked = false;

            try
            {
                isLocked = await _refreshTelemetryMutex.WaitAsync();
                App.Localytics.TagEvent(AnalyticsEventTags.HomePage.TapTelemetryRefresh);
                this.IsRefreshing = true;
                this.IsDisplayRefresh = false;

                await this._garageService.UpdateConnectedTelemetry(this.CurrentGarageMember);
            }
            catch (SafeMutexDeadlockException ex)
            {
                Console.WriteLine($"[SafeMutex] Deadlock encountered refreshing telemetry; exiting. {ex}");
            }
            finally
            {
                IsRefreshing = false;
                IsDisplayRefresh = true;
                this.RaisePropertyChanged(() => this.GaugeConfiguration);
                this.RaisePropertyChanged(() => this.TimestampText);

                if (isLocked)
                {
                    this._refreshTelemetryMutex.Release();
                }
            }
        }

        private CommandEx _wakeCommand;

        public CommandEx WakeCommand
        {
            get
            {
                return this._wakeCommand;
            }

            protected set
            {
                if (Equals(this._wakeCommand, value))
                {
                    return;
                }

                this._wakeCommand = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Only runs for a vehicle on which remote wake is available. It dims the icon and shows
        /// the in-progress text, sends the wake request, then shows the returned alert in the
        /// remote operations dialog; errors are logged and the idle icon and text are restored in
        /// every case.
        /// </summary>
        public async void RequestWake()
        {
            try
            {
                if (this.CurrentGarageMember is Vehicle vehicle && this.IsWakeIconVisible)
                {
                    this.WakeIconOpacity = 0.5;
                    this.WakeText = StringResources.RemoteWakeInProgressText;
                    var activeAlert = await this._remoteWakeService.RequestRemoteWakeAsync((vehicle as Vehicle).Vin);
                    await this._activeAlertStateService.ShowRemoteOperationsStatusDialog(activeAlert);
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Error remote wake request.");
            }
            finally
            {
                this.WakeText = StringResources.RemoteWakeText;
                this.WakeIconOpacity = 1;
            }
        }

        private CommandEx _showIgnitionSecurityCommand;

        public CommandEx ShowIgnitionSecurityCommand
        {
            get
            {
                return this._showIgnitionSecurityCommand;
            }

            protected set
            {
                if (Equals(this._showIgnitionSecurityCommand, value))
                {
                    return;
                }

                this._showIgnitionSecurityCommand = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Uses IsRefreshing as a busy flag, so a second tap while this dialog or a telemetry
        /// refresh is running returns at once. The flags are restored in finally even if the dialog
        /// throws.
        /// </summary>
        public async void ShowIgnitionSecurity()
        {
            if (this.IsRefreshing)
            {
                return;
            }

            App.Localytics.TagEvent(AnalyticsEventTags.IgnitionSecurity.TapIgnitionSecurityHomePage);
            this.IsRefreshing = true;
            this.IsDisplayRefresh = false;

            try
            {
                if (this._featureService.IsIgnitionSecurityEnabled())
                {
                    if (this.CurrentGarageMember is Vehicle vehicle)
                    {
                        await this._activeAlertStateService.ShowIgnitionSecurity(vehicle, this.VehicleIgnitionSecurityStatus);
                    }
                }
            }
            finally
            {
                this.IsRefreshing = false;
                this.IsDisplayRefresh = true;
            }
        }

        private CommandEx _toggleGeneratorPowerCommand;

        public CommandEx ToggleGeneratorPowerCommand
        {
            get
            {
                return this._toggleGeneratorPowerCommand;
            }

            protected set
            {
                if (Equals(this._toggleGeneratorPowerCommand, value))
                {
                    return;
                }

                this._toggleGeneratorPowerCommand = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Hands the current member to the garage service to toggle its power; nothing happens when
        /// no member is selected.
        /// </summary>
        public void ToggleGeneratorPower()
        {
            if (this.CurrentGarageMember != null)
            {
                this._garageService.ToggleGarageMemberPower(this.CurrentGarageMember);
            }
        }

        /// <summary>
        /// For a vehicle with the feature on, the button shows only when both the FCS model check
        /// and remote eligibility pass. When subscriptions are enforced it also needs a valid
        /// subscription on the connected data, with null data counting as none. A feature that is
        /// off or a member that is not a vehicle leaves all three flags unchanged.
        /// </summary>
        public async Task ShowIgnitionSecurityButton()
        {
            if (this._featureService.IsIgnitionSecurityEnabled())
            {
                var garageMemberTask = this.CurrentGarageMember;
                if (garageMemberTask is Vehicle vehicle)
                {
                    this.IsFcsEnabledIgnitionSecurity = await this._fcsService.IsFeatureEnabledForModelId(vehicle.ModelId, "IgnitionSecurity");
                    this.IsRemoteEnabled = await this._ignitionSecurityService.IsVehicleRemoteEligible(vehicle.Vin, "4003");
                    
                    if (this.IsRemoteEnabled && this.IsFcsEnabledIgnitionSecurity)
                    {
                        if (this._featureService.IsRideCommandPlusSubscriptionsEnabled())
                        {
                            this.IsIgnitionSecurityShowButton = vehicle.ConnectedDataProperties?.HasValidRideCommandPlusSubscription ?? false;
                        }
                        else
                        {
                            this.IsIgnitionSecurityShowButton = true;
                        }
                    }
                    else
                    { 
                        this.IsIgnitionSecurityShowButton = false;
                    }
                }
            }
        }

        /// <summary>
        /// Base navigation handling runs first, then the one-time startup work.
        /// </summary>
        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            await base.OnNavigatedTo(navEventArgs);

            this.Initialize();
        }

        /// <summary>
        /// Marshals the whole update to the main thread. Vehicles refresh their subscription and
        /// then validate policy and telemetry; generators enable telemetry and fetch it. Re-raising
        /// properties and moving handlers happen only for a member with a new GuidKey.
        /// </summary>
        protected async void GarageService_OnSelectedGarageMemberChanged(object sender, IGarageable e)
        {
            await _threadHelper.InvokeOnMainThreadAsync(async () =>
            {
                bool isNewGarageMember = false;
                try
                {
                    // Example: an event for the same vehicle with the same GuidKey, or null
                    // following null, is not new, so handlers stay attached and only ShowAnimation
                    // is reset.
                    if (e?.GuidKey != this._lastCurrentGarageMember?.GuidKey)
                    {
                        isNewGarageMember = true;
                    }

                    this.ShowAnimation = isNewGarageMember;

                    if (e is Vehicle vehicle)
                    {
                        // The subscription is refreshed before the finally block's
                        // ShowIgnitionSecurityButton call reads
                        // HasValidRideCommandPlusSubscription.
                        await this._rcpSubscriptionService.GetAndUpdateAsync(vehicle);
                        await this.ValidateVehiclePolicyAndUpdateConnectedVehicleData(vehicle, false, null);
                    }
                    else if (e is Generator generator)
                    {
                        await this.ValidateGeneratorPolicyAndUpdateConnectedData(generator);
                    }
                }
                finally
                {
                    // The if check prevents against firing off the selected garage member changed event
                    // each time the telemetry and/or location updates complete.
                    if (isNewGarageMember)
                    {
                        TaskExtensions.Forget(this.ShowIgnitionSecurityButton()); // Each time the selected garage member changes, check to see if user is allowed to see the ignition security status.
                        this.RaisePropertyChanged(() => this.CurrentGarageMember);
                        this.RaisePropertyChanged(() => this.TimestampText);
                        this.RaisePropertyChanged(() => this.OtherVehiclesHaveActiveAlerts);
                        this.RaisePropertyChanged(() => this.IsTelemetryEnabled);
                        this.RaiseVehicleIgnitionSecurityPropertyChanges();

                        // unregister from previous IGarageable events
                        if (this._lastCurrentGarageMember is INotifyPropertyChanged previousObservableObject)
                        {
                            previousObservableObject.PropertyChanged -= this.SelectedGarageable_OnPropertyChanged;

                            // Both the recorded status object and the connected data's current
                            // status are unhooked, because the connected data may have been given
                            // a new status object after it was recorded.
                            if (this._lastCurrentGarageMember is Vehicle previousVehicle && previousVehicle.ConnectedVehicleData is ConnectedVehicleData previousCvd)
                            {
                                previousCvd.PropertyChanged -= this.SelectedGarageable_ConnectedVehicleData_PropertyChanged;
                                if (this.prevIgnitionSecurityStatus != null)
                                {
                                    this.prevIgnitionSecurityStatus.PropertyChanged -= this.SelectedGarageable_ConnectedVehicleData_PropertyChanged;
                                }

                                // A replacement with an unchanged status is hooked but not recorded.
                                if (previousCvd.IgnitionSecurityStatus != null)
                                {
                                    previousCvd.IgnitionSecurityStatus.PropertyChanged -= this.SelectedGarageable_ConnectedVehicleData_PropertyChanged;
                                }
                            }
                        }

                        // register for property changed events
                        if (e is INotifyPropertyChanged observableObject)
                        {
                            observableObject.PropertyChanged += this.SelectedGarageable_OnPropertyChanged;

                            // Hooks the new vehicle's connected data and its current status
                            // object, and records that object so the connected-data handler can
                            // tell when a replacement arrives.
                            if (e is Vehicle vehicle && vehicle.ConnectedVehicleData is ConnectedVehicleData cvd)
                            {
                                cvd.PropertyChanged += this.SelectedGarageable_ConnectedVehicleData_PropertyChanged;
                                this.prevIgnitionSecurityStatus = vehicle.ConnectedVehicleData.IgnitionSecurityStatus;
                                if (this.prevIgnitionSecurityStatus != null)
                                {
                                    this.prevIgnitionSecurityStatus.PropertyChanged += this.SelectedGarageable_ConnectedVehicleData_PropertyChanged;
                                }
                            }
                        }
                    }

                    // Cleared whether or not the member was new, ending the animation started at
                    // the top of the handler.
                    this.ShowAnimation = false;

                    // Recorded even when the member was not new, so the next comparison always
                    // uses the latest event's member.
                    this._lastCurrentGarageMember = e;
                }
            });
        }

        /// <summary>
        /// Only changes to gauges, vehicle data, diagnostic codes, maintenance schedule or
        /// connected data trigger the full re-raise, which is queued to the main thread; other
        /// property names are ignored.
        /// </summary>
        protected void SelectedGarageable_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IGarageable.GaugeConfiguration) ||
                e.PropertyName == nameof(Vehicle.VehicleData) ||
                e.PropertyName == nameof(Vehicle.DiagnosticCodes) ||
                e.PropertyName == nameof(Vehicle.MaintenanceSchedule) ||
                e.PropertyName == nameof(Vehicle.ConnectedVehicleData))
            {
                this._threadHelper.BeginInvoke(this.NotifyGarageMemberPropertiesChanged);
            }
        }

        /// <summary>
        /// Shared by the connected data object and the ignition security status object, so it fires
        /// for changes on either. Pending statuses raise the pending flag, and a settled status
        /// clears the flags and shows the dialog. Transitions then produce a loading delay, a
        /// failure toast or an On/Off toast. A TcuRemoteWakeState change triggers a telemetry
        /// refresh.
        /// </summary>
        protected async void SelectedGarageable_ConnectedVehicleData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var garageMember = this.CurrentGarageMember;
            if (garageMember is Vehicle vehicle)
            {
                if (e.PropertyName == nameof(ConnectedVehicleData.SecuritySettings) ||
                    e.PropertyName == nameof(ConnectedVehicleData.IgnitionSecurityStatus) ||
                    e.PropertyName == nameof(VehicleIgnitionSecurityStatus.Status)
                    )
                {
                    // Re-raises the ignition security properties and re-checks the button on the
                    // main thread, even when the status turns out to be missing below.
                    this._threadHelper.BeginInvoke(this.RaiseVehicleIgnitionSecurityPropertyChanges);

                    // To ensure the value is up to date, always get the value from the vehicle.
                    var incomingSecurityStatus = vehicle.ConnectedVehicleData?.IgnitionSecurityStatus;
                    if (incomingSecurityStatus == null || incomingSecurityStatus.Status == IgnitionSecurityStatus.NotAvailable)
                    {
                        return;
                    }

                    // Ensure we have an event handler on the current ignition security.
                    if (incomingSecurityStatus != this.prevIgnitionSecurityStatus)
                    {
                        if (this.prevIgnitionSecurityStatus != null)
                        {
                            this.prevIgnitionSecurityStatus.PropertyChanged -= this.SelectedGarageable_ConnectedVehicleData_PropertyChanged;
                        }

                        // Removing before adding keeps exactly one subscription on the incoming
                        // object, even if it was already hooked.
                        incomingSecurityStatus.PropertyChanged -= this.SelectedGarageable_ConnectedVehicleData_PropertyChanged;
                        incomingSecurityStatus.PropertyChanged += this.SelectedGarageable_ConnectedVehicleData_PropertyChanged;
                    }

                    // A settled On or Off status seen before the first transition has been
                    // processed marks that the launch dialog is still owed.
                    if (!this.HasIgnitionSecurityInitilized &&
                        (incomingSecurityStatus.Status == IgnitionSecurityStatus.On ||
                        incomingSecurityStatus.Status == IgnitionSecurityStatus.Off))
                    {
                        this.ShowPendingModalAppLaunch = true;
                    }

                    if (incomingSecurityStatus.Status == IgnitionSecurityStatus.PendingOn ||
                        incomingSecurityStatus.Status == IgnitionSecurityStatus.PendingOff)
                    {
                        this.ShowIgnitionSecurityPendingModal = true;
                    }
                    else
                    {
                        // A settled status refreshes alerts and shows the status dialog only when
                        // a pending request was outstanding or it is the first settled status
                        // since launch. Both flags are cleared here, so a re-raised status does not.
                        if (this.ShowIgnitionSecurityPendingModal || this.ShowPendingModalAppLaunch)
                        {
                            this.ShowIgnitionSecurityPendingModal = false;
                            this.ShowPendingModalAppLaunch = false;
                            await this._activeAlertStateService.GetActiveAlertsForConnectedVehicles(vehicle);
                            await this._activeAlertStateService.ShowIgnitionSecurity(vehicle, incomingSecurityStatus);
                        }
                    }

                    // When the incoming object is the same instance as the recorded one, both
                    // statuses are read from one object and are always equal, so this block then
                    // runs only for pending statuses.
                    var previousStatus = this.prevIgnitionSecurityStatus?.Status;
                    var incomingStatus = incomingSecurityStatus?.Status;
                    if (previousStatus != incomingStatus || incomingSecurityStatus.Status == IgnitionSecurityStatus.PendingOn || incomingSecurityStatus.Status == IgnitionSecurityStatus.PendingOff)
                    {
                        // Compares the recorded object's PreviousStatus with the incoming status.
                        // Example: recorded PreviousStatus On and incoming Off counts as changed;
                        // recorded PreviousStatus Off and incoming Off does not, which shows the
                        // failure toast.
                        var statusChanged = this.prevIgnitionSecurityStatus?.PreviousStatus != incomingSecurityStatus?.Status;
                        this.prevIgnitionSecurityStatus = incomingSecurityStatus;

                        try
                        {
                            if (!statusChanged)
                            {
                                this.CustomToast(StringResources.IgnitionSecurityFailureToast, this.toastDisplayTimeout, ToastPosition.Bottom, ColorPalette.White, ColorPalette.GrayToastMessage);
                            }
                            else
                            {
                                if (incomingSecurityStatus.Status == IgnitionSecurityStatus.PendingOn || incomingSecurityStatus.Status == IgnitionSecurityStatus.PendingOff)
                                {
                                    if (incomingSecurityStatus.Summary != null)
                                    {
                                        incomingSecurityStatus.Summary.IsLoading = true;
                                        // Holds the summary in its loading state for 10 seconds
                                        // before continuing; the handler returns to its caller at
                                        // this await, so other events can be processed meanwhile.
                                        await Task.Delay(TimeSpan.FromSeconds(10));
                                        incomingSecurityStatus.Summary.IsLoading = false;
                                    }

                                    // Because a pending status has already set
                                    // ShowIgnitionSecurityPendingModal above, this normally shows
                                    // the dialog after the delay, unless a settled status handled
                                    // in the meantime has cleared both flags.
                                    this._threadHelper.BeginInvoke(async () =>
                                    {
                                        if (this.ShowIgnitionSecurityPendingModal || this.ShowPendingModalAppLaunch)
                                        {
                                            this.ShowIgnitionSecurityPendingModal = false;
                                            await this._activeAlertStateService.GetActiveAlertsForConnectedVehicles(vehicle);
                                            await this._activeAlertStateService.ShowIgnitionSecurity(vehicle, incomingSecurityStatus);
                                        }
                                    });
                                }
                                else
                                {
                                    // The first settled transition only sets the initialized flag;
                                    // On/Off toasts appear for later transitions.
                                    if (this.HasIgnitionSecurityInitilized)
                                    {
                                        if (this.VehicleIgnitionSecurityStatus.Status == IgnitionSecurityStatus.On)
                                        {
                                            this.CustomToast(StringResources.IgnitionSecurityOnText, this.toastDisplayTimeout, ToastPosition.Bottom, ColorPalette.White, ColorPalette.GrayToastMessage);
                                        }
                                        else if (vehicle?.ConnectedVehicleData.IgnitionSecurityStatus.Status == IgnitionSecurityStatus.Off)
                                        {
                                            this.CustomToast(StringResources.IgnitionSecurityOffText, this.toastDisplayTimeout, ToastPosition.Bottom, ColorPalette.White, ColorPalette.GrayToastMessage);
                                        }
                                    }

                                    this.HasIgnitionSecurityInitilized = true;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            this.Log().Error(ex, "Ignition Security Status Update Toasting");
                        }
                    }
                }
            }

            // Checked outside the vehicle block, so a remote wake state change on the hooked
            // connected data always starts a telemetry refresh.
            if (e.PropertyName == nameof(ConnectedVehicleData.TcuRemoteWakeState))
            {
                this.RefreshTelemetry();
            }
        }

        /// <summary>
        /// Any change to the garage membership re-raises all member-derived properties on the main
        /// thread.
        /// </summary>
        protected void GarageService_OnGarageMembersChanged(object sender, IEnumerable<IGarageable> e)
        {
            this._threadHelper.BeginInvoke(this.NotifyGarageMemberPropertiesChanged);
        }

        /// <summary>
        /// Acts only when the updated policy is for the VIN of the selected vehicle; the policy is
        /// passed on, so the start-up fallback in validation is skipped.
        /// </summary>
        protected async void RolesService_OnVehiclePolicyUpdated(object sender, VehiclePolicyContract e)
        {
            var currentVehicle = this.CurrentGarageMember as Vehicle;

            if (currentVehicle is not null)
            {
                if (currentVehicle.Vin == e?.Vin)
                {
                    await this._threadHelper.InvokeOnMainThreadAsync(async () =>
                    {
                        await this.ValidateVehiclePolicyAndUpdateConnectedVehicleData(currentVehicle, false, e);
                    });
                }
            }
        }

        /// <summary>
        /// The set of other vehicles with alerts may have changed, so the indicator is re-raised on
        /// the main thread.
        /// </summary>
        private void OnActiveAlertsUpdated(object sender, IEnumerable<ConnectedVehicleActiveAlert> connectedVehicleActiveAlerts)
        {
            this._threadHelper.BeginInvoke(() =>
            {
                this.RaisePropertyChanged(() => this.OtherVehiclesHaveActiveAlerts);
            });
        }

        /// <summary>
        /// Runs once through Initialize. The authentication subscription is additionally guarded by
        /// its token; the privacy and metric subscriptions keep no token.
        /// </summary>
        private void SubscribeToMessages()
        {
            if (this._authenticationChangedMessageToken == null)
            {
                this._authenticationChangedMessageToken = this.eventHub.SubscribeOnUiThread<AuthenticationStateChangedMessage>(msg =>
                {
                    this.RaisePropertyChanged(nameof(this.IsLoggedIn));
                    this.RaisePropertyChanged(() => this.ShouldShowAddVehicleButton);
                    this.RaisePropertyChanged(() => this.ShouldShowAllVehiclesButton);
                    this.NotifyGarageMemberPropertiesChanged();
                });
            }

            // Revalidates policy and telemetry when privacy settings change for the VIN of the
            // selected vehicle; other VINs are ignored.
            this.eventHub.SubscribeOnUiThread<VehiclePrivacySettingsChangedMessage>(async msg =>
            {
                if (this.CurrentGarageMember is Vehicle vehicle)
                {
                    if (msg.Vin == vehicle.Vin)
                    {
                        await this.ValidateVehiclePolicyAndUpdateConnectedVehicleData(vehicle, true, null);
                    }
                }
            });

            // A unit system change refreshes telemetry so the gauges are updated.
            this.eventHub.SubscribeOnUiThread<UseMetricChangedMessage>(msg =>
            {
                this.RefreshTelemetry();
            });

            // Handles the first generator-telemetry message only: it re-raises the gauges, then
            // unsubscribes using the stored token.
            this._generatorTelemetryMessageToken = this.eventHub.SubscribeOnUiThread<GeneratorTelemetryStartedMessage>(msg =>
            {
                this.RaisePropertyChanged(() => this.GaugeConfiguration);

                if (this._generatorTelemetryMessageToken != null)
                {
                    this.eventHub.Unsubscribe<GeneratorTelemetryStartedMessage>(this._generatorTelemetryMessageToken);
                }
            });
        }

        /// <summary>
        /// Raises each member-derived property in turn, recording which one is being raised so a
        /// failing handler is logged with that property's name. Afterwards it re-checks the
        /// ignition security button, and ShowAnimation is cleared whether or not raising failed.
        /// </summary>
        private void NotifyGarageMemberPropertiesChanged()
        {
            var notifyingProperty = string.Empty;
            try
            {
                notifyingProperty = nameof(this.CurrentGarageMember);
                this.RaisePropertyChanged(nameof(this.CurrentGarageMember));

                notifyingProperty = nameof(this.ShouldShowAddVehicleButton);
                this.RaisePropertyChanged(nameof(this.ShouldShowAddVehicleButton));

                notifyingProperty = nameof(this.ShouldShowAllVehiclesButton);
                this.RaisePropertyChanged(nameof(this.ShouldShowAllVehiclesButton));

                notifyingProperty = nameof(this.TimestampText);
                this.RaisePropertyChanged(nameof(this.TimestampText));

                notifyingProperty = nameof(this.IsTelemetryEnabled);
                this.RaisePropertyChanged(nameof(this.IsTelemetryEnabled));

                notifyingProperty = nameof(this.GaugeConfiguration);
                this.RaisePropertyChanged(nameof(this.GaugeConfiguration));

                notifyingProperty = nameof(this.VehicleIgnitionSecurityStatus);
                this.RaisePropertyChanged(nameof(this.VehicleIgnitionSecurityStatus));

                notifyingProperty = nameof(this.IsIgnitionSecurityVisible);
                this.RaisePropertyChanged(nameof(this.IsIgnitionSecurityVisible));

                notifyingProperty = nameof(this.OtherVehiclesHaveActiveAlerts);
                this.RaisePropertyChanged(nameof(this.OtherVehiclesHaveActiveAlerts));

                notifyingProperty = nameof(this.IsWakeIconVisible);
                this.RaisePropertyChanged(nameof(this.IsWakeIconVisible));

                notifyingProperty = nameof(this.UserIsOwner);
                this.RaisePropertyChanged(nameof(this.UserIsOwner));

                notifyingProperty = nameof(this.PrimaryImageUrl);
                this.RaisePropertyChanged(nameof(this.PrimaryImageUrl));

                notifyingProperty = string.Empty;

                TaskExtensions.Forget(this.ShowIgnitionSecurityButton()); // Each time the garage member's properties change, check to see if the ignition status button should probably be shown.
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, $"Failed during raise of property changed event for '{notifyingProperty}' page model property.");
            }
            finally
            {
                this.ShowAnimation = false;
            }
        }

        /// <summary>
        /// Telemetry is shown only when the telemetry feature is on and the vehicle ends up with
        /// telemetry data; missing data is fetched first. Hidden telemetry is cleared from the
        /// vehicle, as are locations without view_location permission, and either clearing persists
        /// the vehicle in the background. When nothing was cleared the method returns without
        /// persisting, and any exception is logged.
        /// </summary>
        private async Task ValidateVehiclePolicyAndUpdateConnectedVehicleData(Vehicle currentVehicle, bool useCachedVehiclePolicy, VehiclePolicyContract vehiclePolicy = null)
        {
            // Validate service says vehicle shows telemetry gauges or not
            try
            {
                // Shown at the start of validation; the branches below then leave it on or off
                // depending on whether telemetry is shown.
                this.IsDisplayRefresh = true;

                // By default, false
                var showTelemetry = false;

                // Flag to clear connected data if local storage has telemetry gauge information.
                var clearConnectedDataLocalCache = false;

                if (this._featureService.IsVehicleTelemetryEnabled())
                {
                    // Get connected telemetry data if not present
                    if (currentVehicle?.ConnectedVehicleData?.Telemetry == null)
                    {
                        await this._garageService.UpdateConnectedTelemetry(currentVehicle);
                    }

                    // Originally this check was to see if the vehicle is in a connected state in the policy, not null was to disable telemetry when the VESS policy request fails. Now the policy request doesnt mean much but its implementation remains as an extra guard condition.
                    showTelemetry = currentVehicle?.ConnectedVehicleData?.Telemetry != null;

                    // Cant trust the device management data after initial VESS policy receipt comes we have to rely on long term cached device management data.
                    // Otherwise if the VESS is down when customer launches the app, telemetry will mistakenly be flagged and needlessly requested (as well as location).
                    // Bottom line if the API fails to get a response from VESS the off case scenario where we need to rely on it does not get used.
                    if (vehiclePolicy == null)
                    {
                        // Start up scenario were we dont yet have the VESS RBAC policy (so base required permission off DeviceMgt)
                        // For app experience that does not follow RBAC per feature, enable telemetry if we get it from device mgt.
                        if (currentVehicle?.AppSku == AppSku.SLG || currentVehicle?.AppSku == AppSku.IND)
                        {
                            if (currentVehicle.HasDisplay)
                            {
                                if (currentVehicle.ConnectedVehicleData?.Telemetry != null)
                                {
                                    showTelemetry = true;   // VESS 
                                }
                            }
                        }
                    }
                }

                // If no permission; gauges are turned off entirely
                if (!showTelemetry)
                {
                    this.IsTelemetryEnabled = false;
                    this.IsDisplayRefresh = false; // Only for ORV app show the refresh button.

                    // Ensure that connected telemetry is nulled out
                    currentVehicle?.ClearTelemetryValues();

                    // Clear telemetry from persistence
                    clearConnectedDataLocalCache = true;
                }
                else
                {
                    this.IsTelemetryEnabled = true;
                    this.IsDisplayRefresh = true; // Should only be for ORV app.
                }

                if (!await this._rolesService.HasPermissionAsync(currentVehicle?.Vin, "view_location", true))
                {
                    if (currentVehicle?.ConnectedVehicleData != null)
                    {
                        currentVehicle.ConnectedVehicleData.Locations.Clear();
                        currentVehicle.ConnectedVehicleData.LocationSnapshotPath = string.Empty;
                    }

                    // Clear locations from persistence
                    clearConnectedDataLocalCache = true;
                }

                if (!clearConnectedDataLocalCache)
                {
                    return;
                }

                // Before persisting, the last remote operation in the selected vehicle's status
                // summary is stamped with this vehicle's VIN.
                if (this._featureService.IsIgnitionSecurityEnabled())
                {
                    if (this.VehicleIgnitionSecurityStatus?.Summary?.LastRemoteOperation != null)
                    {
                        this.VehicleIgnitionSecurityStatus.Summary.LastRemoteOperation.Vin = currentVehicle?.Vin;
                    }
                }

                // The upsert runs on a background thread and is not awaited, so validation
                // finishes before the cleared data is saved.
                TaskExtensions.Forget(this._threadHelper.InvokeOnBackgroundThread(() => this._garageService.UpsertVehicle(currentVehicle, false, false, false)));
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Error validating vehicle policy.");
            }
        }

        /// <summary>
        /// Generators skip policy checks: telemetry is always enabled before their connected
        /// telemetry is fetched.
        /// </summary>
        private async Task ValidateGeneratorPolicyAndUpdateConnectedData(Generator generator)
        {
            this.IsTelemetryEnabled = true;
            await this._garageService.UpdateConnectedTelemetry(generator);
        }

        /// <summary>
        /// Null colors fall back to the toast defaults and then to Color.Default; the duration and
        /// position are passed to the toast config unchanged.
        /// </summary>
        private void CustomToast(string msgString, int duration, ToastPosition topbottom, Color? textColor, Color? backColor)
        {
            Color textColorNotNull = textColor ?? ToastConfig.DefaultMessageTextColor ?? Color.Default;
            Color backColorNotNull = backColor ?? ToastConfig.DefaultBackgroundColor ?? Color.Default;
            var toastConfig = new ToastConfig(msgString);
            toastConfig.SetMessageTextColor(textColorNotNull);
            toastConfig.SetBackgroundColor(backColorNotNull);
            toastConfig.SetDuration(duration);
            toastConfig.SetPosition(topbottom);
            this._userDialogs.Toast(toastConfig);
        }

        /// <summary>
        /// Re-checks button eligibility in the background, then raises the status and visibility so
        /// bindings re-read them.
        /// </summary>
        private void RaiseVehicleIgnitionSecurityPropertyChanges()
        {
            TaskExtensions.Forget(this.ShowIgnitionSecurityButton()); // Each time either the ignition security state changes, check to see if user is allowed to seet he ignition security status.
            this.RaisePropertyChanged(() => this.VehicleIgnitionSecurityStatus);
            this.RaisePropertyChanged(() => this.IsIgnitionSecurityVisible);
        }

        /// <summary>
        /// Shared display duration for every toast CustomToast shows from the ignition security
        /// handler.
        /// </summary>
        private int toastDisplayTimeout = 3500;
    }
}
