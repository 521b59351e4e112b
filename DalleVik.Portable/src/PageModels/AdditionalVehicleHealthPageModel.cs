/*
 * Backs the vehicle health page: it pulls the selected garage member's telemetry and diagnostic
 * codes, shows the member's gauge configuration as one flat list of group headers each followed by
 * its gauges, and lets the user refresh or request a remote wake. GetLatestAndUpdate is the common
 * path: the garage service refreshes telemetry, vehicles also get their DTCs, then the member's
 * GaugeConfiguration is assigned, which raises notifications for the list and the timestamp.
 * Generator telemetry arrives through a static event, and vehicle state changes arrive through
 * PropertyChanged on the vehicle's connected data. The tap handler and the list getter share the
 * remote wake flag and the header names, which the getter rewrites on every read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Splat;
using DalleVik.Portable;
using DalleVik.Portable.BluetoothLEPowerGen;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.RemoteOperations;
using DalleVik.Portable.Models.Gauge;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.ConnectedVehicle;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Additional vehicle health page model.
    /// </summary>
    public class AdditionalVehicleHealthPageModel : PageModelBase, IEnableLogger
    {
        private readonly IGarageService garageService;
        private readonly IDTCService dTCService;
        private readonly INavigationService navigationService;
        private readonly IFeatureService featureService;
        private readonly IConnectedVehicleRemoteWakeService remoteWakeService;
        private readonly IActiveAlertStateService activeAlertStateService;
        /// <summary>
        /// These flags stop re-entry: isRefreshBusy drops refresh requests while one is still
        /// awaiting, and isTappedBusy drops gauge taps while a navigation is still awaiting.
        /// </summary>
        private bool isRefreshBusy;
        private bool isTappedBusy;

        /// <summary>
        /// Gets the selected garage member.
        /// </summary>
        /// <value>The selected garage member.</value>
        public IGarageable SelectedGarageMember => garageService.SelectedGarageMember;

        /// <summary>
        /// Gets the selected connected data.
        /// </summary>
        /// <value>The selected connected data.</value>
        public IConnectedData SelectedConnectedData => SelectedGarageMember?.ConnectedDataProperties;

        /// <summary>
        /// Gets the current vehicle telemetry.
        /// </summary>
        /// <value>The current vehicle telemetry.</value>
        public IConnectedTelemetry CurrentVehicleTelemetry => SelectedConnectedData?.ConnectedTelemetryProperties ?? null;

        private GaugeConfiguration gaugeConfiguration;

        /// <summary>
        /// Gets the gauge configuration.
        /// </summary>
        /// <value>The gauge configuration.</value>
        public GaugeConfiguration GaugeConfiguration
        {
            get => gaugeConfiguration;
            protected set
            {
                // Equals on the instance already held returns true, so reassigning it raises no
                // notifications. GroupedGaugeValues and Timestamp are raised as well because both
                // are computed from this value or from the selected member's data.
                if (Equals(gaugeConfiguration, value))
                {
                    return;
                }

                gaugeConfiguration = value;
                RaisePropertyChanged(nameof(GroupedGaugeValues));
                RaisePropertyChanged(nameof(Timestamp));
                RaisePropertyChanged(nameof(GaugeConfiguration));
            }
        }

        /// <summary>
        /// Gets the grouped gauge values to be used in the LLV.
        /// </summary>
        /// <value>The grouped gauge values.</value>
        public List<object> GroupedGaugeValues
        {
            get
            {
                var groupedVals = new List<object>();

                // An unset or empty configuration yields an empty list rather than null, so the
                // bound list simply shows nothing.
                if (GaugeConfiguration == null || !GaugeConfiguration.Any())
                {
                    return groupedVals;
                }

                // Each read rewrites the icon on the shared header object. It shows the wake icon
                // when a remote wake can be requested and the sync icon otherwise.
                if (IsRemoteWakeVisible)
                {
                    GaugeConfiguration.GroupByTimestampLatest.ImageSource = "IconWakeBlack";
                }
                else
                {
                    GaugeConfiguration.GroupByTimestampLatest.ImageSource = "IconSync";
                }

                // While a wake runs, the header name is overwritten with the in-progress text.
                // OnTimeStampTapped saves the original names beforehand and puts them back in its
                // finally block.
                if (IsRemoteWakeInProgress)
                {
                    GaugeConfiguration.GroupByTimestampLatest.Name = StringResources.RemoteWakeInProgressText;
                }

                // Order matters for the flat list: each header object comes first with its gauges
                // right after it. For example, the latest header with three gauges and the other
                // header with two gauges gives seven entries.
                groupedVals.Add(GaugeConfiguration.GroupByTimestampLatest);
                groupedVals.AddRange(GaugeConfiguration.GroupByTimestampLatest.GaugeValues);

                // The second group is added only when it has gauges. Its icon and name are
                // rewritten only when it already has a non-empty name.
                if (GaugeConfiguration.GroupByTimestampOther.GaugeValues.Any())
                {
                    if (!string.IsNullOrEmpty(GaugeConfiguration.GroupByTimestampOther?.Name))
                    {
                        if (IsRemoteWakeVisible)
                        {
                            GaugeConfiguration.GroupByTimestampOther.ImageSource = "IconWakeBlack";
                        }
                        else
                        {
                            GaugeConfiguration.GroupByTimestampOther.ImageSource = "IconSync";
                        }

                        if (IsRemoteWakeInProgress)
                        {
                            GaugeConfiguration.GroupByTimestampOther.Name = StringResources.RemoteWakeInProgressText;
                        }
                    }

                    groupedVals.Add(GaugeConfiguration.GroupByTimestampOther);
                    groupedVals.AddRange(GaugeConfiguration.GroupByTimestampOther.GaugeValues);
                }

                return groupedVals;
            }
        }

        /// <summary>
        /// Gets the timestamp.
        /// </summary>
        /// <value>The timestamp.</value>
        public string Timestamp
        {
            get
            {
                // Returns an empty string when there is no connected data or when its
                // TelemetryTimeStamp has no value. Otherwise the timestamp is passed through
                // TimeElapsedConverter with no parameter or culture.
                if (SelectedConnectedData != null)
                {
                    var telemetryDateTime = SelectedConnectedData?.TelemetryTimeStamp;
                    if (telemetryDateTime.HasValue)
                    {
                        var converter = new TimeElapsedConverter();
                        return (string)converter.Convert(telemetryDateTime, typeof(string), null, null);
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the page title.
        /// </summary>
        /// <value>The page title.</value>
        public string PageTitle
        {
            get
            {
                // The SKU picks the noun formatted into the title: IND uses the capitalized bike
                // text, SLG uses the Slingshot text, and every other SKU uses the generic vehicle
                // text.
                if (AppConfig.AppSku == AppSku.IND)
                {
                    return string.Format(StringResources.VehicleHealthPageTitle, StringResources.CapitalizedBike);
                }
                else if (AppConfig.AppSku == AppSku.SLG)
                {
                    return string.Format(StringResources.VehicleHealthPageTitle, StringResources.Slingshot);
                }
                else
                {
                    return string.Format(StringResources.VehicleHealthPageTitle, StringResources.Vehicle);
                }
            }
        }

        private bool isRefreshing;

        /// <summary>
        /// Gets a value indicating whether this instance is refreshing.
        /// </summary>
        /// <value><c>true</c> if this instance is refreshing; otherwise, <c>false</c>.</value>
        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                if (isRefreshing == value)
                {
                    return;
                }

                isRefreshing = value;
                RaisePropertyChanged(nameof(IsRefreshing));
            }
        }

        /// <summary>
        /// Gets the time stamp tapped command.
        /// </summary>
        /// <value>The time stamp tapped command.</value>
        public CommandEx TimeStampTappedCommand { get; }

        /// <summary>
        /// Gets the refresh telemetry command.
        /// </summary>
        /// <value>The refresh telemetry command.</value>
        public CommandEx RefreshTelemetryCommand { get; }

        /// <summary>
        /// Gets the gauge tapped command.
        /// </summary>
        /// <value>The gauge tapped command.</value>
        public CommandEx GaugeTappedCommand { get; }

        /// <summary>
        /// Gets a value indicating whether this instance can pull to refresh.
        /// </summary>
        /// <value><c>true</c> if this instance can pull to refresh; otherwise, <c>false</c>.</value>
        public bool IsPullToRefreshEnabled => !(SelectedGarageMember is Generator);

        /// <summary>
        /// Gets a value indicating whether this instance is remote wake visible.
        /// </summary>
        public bool IsRemoteWakeVisible => remoteWakeService.IsRemoteWakeAvailable(SelectedGarageMember);

        private bool isRemoteWakeInProgress;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is remote wake in progress.
        /// </summary>
        public bool IsRemoteWakeInProgress
        {
            get => isRemoteWakeInProgress;
            set
            {
                if (isRemoteWakeInProgress == value)
                {
                    return;
                }

                // Raising GroupedGaugeValues makes the list be read again, and that read is what
                // applies or drops the in-progress header text.
                isRemoteWakeInProgress = value;
                RaisePropertyChanged(nameof(GroupedGaugeValues));
                RaisePropertyChanged(nameof(IsRemoteWakeInProgress));
            }
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="AdditionalVehicleHealthPageModel"/> class.
        /// </summary>
        public AdditionalVehicleHealthPageModel(
            IGarageService garageService,
            IDTCService dTCService,
            INavigationService navigationService,
            IFeatureService featureService,
            IConnectedVehicleRemoteWakeService remoteWakeService,
            IActiveAlertStateService activeAlertStateService)
        {
            this.garageService = garageService;
            this.dTCService = dTCService;
            this.navigationService = navigationService;
            this.featureService = featureService;
            this.remoteWakeService = remoteWakeService;
            this.activeAlertStateService = activeAlertStateService;

            // Command parameters are cast with as, so a parameter of another type reaches the
            // handler as null. A null grouping takes the IsRefreshing branch of OnTimeStampTapped,
            // and GaugeTapped ignores a null gauge.
            TimeStampTappedCommand = new CommandEx(args => OnTimeStampTapped(args as GaugeValuesGrouping));

            RefreshTelemetryCommand = new CommandEx(OnRefreshTelemetryAsync);

            GaugeTappedCommand = new CommandEx(args => GaugeTapped(args as IGaugeValues));

            // The handler is attached to a static event here and detached in OnDisappearing.
            PowerGeneratorService.GeneratorTelemetryUpdated += PowerGeneratorService_GeneratorTelemetryUpdated;

            // Only a Vehicle with connected vehicle data gets the PropertyChanged subscription
            // that re-raises IsRemoteWakeVisible. Other members, such as generators, skip it.
            if (SelectedGarageMember is Vehicle selectedVehicle)
            {
                if (selectedVehicle?.ConnectedVehicleData != null)
                {
                    selectedVehicle.ConnectedVehicleData.PropertyChanged += ConnectedVehicleData_PropertyChanged;
                }
            }
        }

        /// <inheritdoc />
        public override async Task OnAppearing()
        {
            // Data is fetched before the base appearing logic runs.
            await GetLatestAndUpdate();

            await base.OnAppearing();
        }

        /// <inheritdoc />
        public override Task OnDisappearing()
        {
            PowerGeneratorService.GeneratorTelemetryUpdated -= PowerGeneratorService_GeneratorTelemetryUpdated;
            return base.OnDisappearing();
        }

        private void PowerGeneratorService_GeneratorTelemetryUpdated(object sender, GeneratorTelemetryEventArgs e)
        {
            // New generator telemetry is applied to the selected member. Its gauge configuration
            // is then reassigned, which notifies bindings when it is a different instance.
            if (SelectedGarageMember != null)
            {
                SelectedGarageMember.ApplyNewTelemetryValues(e.GeneratorTelemetry);
                GaugeConfiguration = SelectedGarageMember.GaugeConfiguration;
            }
        }

        private async Task GetLatestAndUpdate()
        {
            // SelectedGarageMember is dereferenced at the end without a null check, so a member
            // must be selected when this runs.
            await garageService.UpdateConnectedTelemetry(SelectedGarageMember);

            if (SelectedGarageMember is Vehicle vehicle)
            {
                // Diagnostic codes are fetched by VIN only for vehicles, and they are stored on
                // the vehicle before the gauge configuration is read.
                vehicle.DiagnosticCodes = await dTCService.GetDtcsAsync(vehicle.Vin);
            }

            GaugeConfiguration = SelectedGarageMember.GaugeConfiguration;
        }

        private async void OnTimeStampTapped(GaugeValuesGrouping gaugeGrouping)
        {
            // The analytics event is tagged on every tap, including taps ignored because a wake is
            // already running.
            App.Localytics.TagEvent(AnalyticsEventTags.VehicleHealth.RefreshVehicleHealth);

            if (IsRemoteWakeInProgress)
            {
                return;
            }

            // A wake is attempted only for a non-null grouping while remote wake is available. Any
            // other tap just sets IsRefreshing.
            if (gaugeGrouping != null && IsRemoteWakeVisible)
            {
                // Header names are captured before the in-progress flag is set. Setting the flag
                // re-reads GroupedGaugeValues, which replaces the names with the in-progress text.
                var latestGroup = GaugeConfiguration?.GroupByTimestampLatest;
                var latestName = latestGroup?.Name;
                var otherGroup = GaugeConfiguration?.GroupByTimestampOther;
                var otherName = otherGroup?.Name;

                IsRemoteWakeInProgress = true;

                try
                {
                    // The tapped header is matched by reference. Any grouping that is not the
                    // latest group is treated as the other group and dimmed to half opacity.
                    if (gaugeGrouping == GaugeConfiguration?.GroupByTimestampLatest)
                    {
                        GaugeConfiguration.GroupByTimestampLatest.ImageOpacity = 0.5;
                    }
                    else
                    {
                        GaugeConfiguration.GroupByTimestampOther.ImageOpacity = 0.5;
                    }

                    // The wake request and the status dialog run only for vehicles. For any other
                    // member only the flag and the opacity change.
                    if (SelectedGarageMember is Vehicle selectedVehicle)
                    {
                        var remoteWakeOperationResult = await remoteWakeService.RequestRemoteWakeAsync(selectedVehicle.Vin, default(CancellationToken));
                        await activeAlertStateService.ShowRemoteOperationsStatusDialog(remoteWakeOperationResult, null);
                    }
                }
                catch (Exception ex)
                {
                    // Failures of the request or the dialog are logged as warnings and not
                    // rethrown, so the finally block still restores the names and the flag.
                    this.Log().Warn(ex.ToString());
                }
                finally
                {
                    // Names are restored before the flag is cleared, so the GroupedGaugeValues
                    // notification raised by clearing it reads the original names.
                    if (latestGroup != null)
                    {
                        latestGroup.Name = latestName;
                    }

                    if (otherGroup != null)
                    {
                        otherGroup.Name = otherName;
                    }

                    IsRemoteWakeInProgress = false;
                }

                // After the wake attempt, whether it succeeded or not, the data is fetched again.
                await GetLatestAndUpdate();
            }
            else
            {
                IsRefreshing = true;
            }
        }

        private async Task OnRefreshTelemetryAsync()
        {
            // The event is tagged before the busy check, so overlapping requests are still
            // counted.
            App.Localytics.TagEvent(AnalyticsEventTags.VehicleHealth.RefreshVehicleHealth);

            if (isRefreshBusy)
            {
                return;
            }

            try
            {
                isRefreshBusy = true;
                await GetLatestAndUpdate();
            }
            finally
            {
                // Both flags are reset whether the update succeeds or throws, so a failed refresh
                // does not block later refreshes or leave IsRefreshing set.
                isRefreshBusy = false;
                IsRefreshing = false;
            }
        }

        private async Task GaugeTapped(IGaugeValues gaugeValues)
        {
            if (gaugeValues == null || isTappedBusy)
            {
                return;
            }

            try
            {
                isTappedBusy = true;

                // Only DTC and next service gauges navigate. Any other gauge type leaves the
                // switch with nothing done.
                switch (gaugeValues.GaugeType)
                {
                    case GaugeType.DtcCode:
                        App.Localytics.TagEvent(AnalyticsEventTags.VehicleHealth.TapDTC);
                        await navigationService.NavigateTo<DiagnosticCodesListPageModel>();
                        break;

                    case GaugeType.NextService:
                        App.Localytics.TagEvent(AnalyticsEventTags.VehicleHealth.TapNextService);
                        App.Localytics.TagEvent(AnalyticsEventTags.MaintentanceReminders.VehicleHealthGaugeTapped);
                        await navigationService.NavigateTo<UpcomingMaintPageModel>();
                        break;
                }
            }
            finally
            {
                isTappedBusy = false;
            }
        }

        private void ConnectedVehicleData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Visibility is re-raised only when the remote wake feature is on and one of the two
            // named properties changed. The property names are matched as literal strings.
            if (featureService.IsRemoteWakeEnabled())
            {
                if (e.PropertyName == "TcuRemoteWakeState" ||
                    e.PropertyName == "IgnitionSecurityStatus")
                {
                    // Only IsRemoteWakeVisible is raised here. The header icons in
                    // GroupedGaugeValues change only when that list is next read.
                    this.RaisePropertyChanged(nameof(IsRemoteWakeVisible));
                }
            }
        }
    }
}
