/*
 * Backs a vehicle-settings screen that edits a vehicle's integration properties (speed limit,
 * restart lock delay, helmet rules, geofences), saves them through the garage service, and pushes
 * them over Bluetooth to the vehicle through the MiniZeus service. Arriving with a vehicle Guid
 * selects the vehicle, sets up the speed range and sets IsPageVisible, which subscribes to service
 * events and hub messages and starts scanning. Leaving the page disconnects and unsubscribes.
 * Connection, passcode-status, push and pending-change flags are shared state from which the sync
 * status text, color, spinner and button state are computed, so each flag's setter raises
 * notifications for the properties that depend on it. A push runs only after the user confirms and
 * the vehicle is connected and not moving; it then writes each setting with the user-entered
 * passcode and records the sync time.
 */
namespace DalleVik.Portable.PageModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using Acr.UserDialogs;
    using Plugin.BluetoothLE;
    using Polly;
    using DalleVik.Portable.Common.Events;
    using DalleVik.Portable.Extensions;
    using DalleVik.Portable.Ivi.Dortabex;
    using DalleVik.Portable.Models;
    using DalleVik.Portable.Models.Messages;
    using DalleVik.Portable.Models.Units;
    using DalleVik.Portable.Services;
    using DalleVik.Portable.Synchronizer2;
    using Splat;
    using Xamarin.Forms;

    /// <summary>
    /// Page model whose bindable properties are mostly computed on read from the current vehicle
    /// and a few flags. Setters skip work when the value is unchanged, so notifications fire only
    /// on real changes.
    /// </summary>
    public class VehicleSettingsPageModel : PageModelBase
    {
        /// <summary>
        /// Restart lock delay used when the pincode toggle is switched on, and as the slider start
        /// value when the vehicle has no stored delay.
        /// </summary>
        private const int RestartLockDelayDefaultValue = 5;
        private readonly IMiniZeusService miniZeusService;
        private readonly IYouthService youthService;
        private readonly ISynchronizer synchronizer;

        private readonly IGeofenceService geofenceService;
        private readonly IGarageService garageService;
        private readonly IThreadInvocationHelper threadHelper;
        private readonly IUserDialogs dialogService;
        private readonly IEventHub eventHub;

        private readonly IB1DisplayTypeService b1DisplayTypeService;

        /// <summary>
        /// Every geofence loaded from the geofence service. The per-vehicle list is filtered out of
        /// this collection, so replacing it through the AllGeofences setter re-runs that filter.
        /// </summary>
        private ObservableCollection<Geofence> allGeofences = new ObservableCollection<Geofence>();

        private CommandEx editPasscodeCommand;
        private CommandEx setEngineLockoutCommand;
        private CommandEx updateCurrentVehicleCommand;
        private CommandEx setMaxSpeedCommand;
        private CommandEx setHelmetBehaviorCommand;
        private CommandEx doneCommand;
        private CommandEx pushOrUnlockCommand;

        private CommandEx editGeofenceCommand;
        private CommandEx startScanningForNearbyYouthVehiclesCommand;
        private CommandEx stopScanningAndDisconnectCommand;

        private Vehicle currentVehicle;
        private bool isPageVisible;
        private bool showConnectingSpinner;
        /// <summary>
        /// Source for the 30-second timer that hides the connecting spinner. StartConnectingSpinner
        /// replaces it each time, and CancelConnectingSpinner cancels it so a stale timer cannot
        /// hide a newer spinner.
        /// </summary>
        private CancellationTokenSource hideConnectingSpinnerCancellationToken;

        /// <summary>
        /// Tokens returned by the event hub's subscribe calls. UnsubscribeFromMessages needs the
        /// same tokens to detach these handlers, so they are overwritten on each subscribe.
        /// </summary>
        private object tokenAppStateChangedMessage;
        private object tokenUpdateYouthVehicleMessage;
        private object tokenUseMetricChangedMessage;
        private object tokenDortabexBluetoothMessage;

        private string helmetDetectionBehaviorText;
        /// <summary>
        /// Starts at 1 and not 0 so a bound slider has a non-empty range before
        /// OnNavigatingHereForFirstTime sets the real bounds from the vehicle's display type.
        /// </summary>
        private int maxSpeedMaxValue = 1;
        private int maxSpeedMinValue;
        private int restartLockValue;
        private int maxSpeedValue;
        private string maxSpeedMaxText;
        private string maxSpeedMinText;
        private IFeatureService featureService;
        private ObservableCollection<Geofence> currentVehicleGeofences;
        private ObservableCollection<GeofenceDataWrapper> geofenceDisplayList;
        /// <summary>
        /// Passcode state shared with the passcode entry page. It is passed out in navigation
        /// arguments and may come back as a different instance.
        /// </summary>
        private GaugeState gaugeStateInformation = new GaugeState();
        private bool isConnectedToVehicle;
        private bool isPasscodeStatusRead;
        private bool isLoading;
        private bool hasMadeChangesSinceLastSync;
        private bool isPasscodeSet;
        private bool isPushingToVehicle;

        public VehicleSettingsPageModel(
            IMiniZeusService miniZeusService,
            IYouthService youthService,
            ISynchronizer synchronizer,
            IGeofenceService geofenceService,
            IGarageService garageService,
            IThreadInvocationHelper threadHelper,
            IUserDialogs dialogService,
            IFeatureService featureService,
            IEventHub eventHub,
            IB1DisplayTypeService b1DisplayTypeService)

        {
            // Only stores dependencies; no vehicle is chosen until OnNavigatedTo receives a
            // vehicle Guid.
            this.miniZeusService = miniZeusService;
            this.youthService = youthService;
            this.synchronizer = synchronizer;
            this.garageService = garageService;
            this.threadHelper = threadHelper;
            this.dialogService = dialogService;
            this.FeatureService = featureService;
            this.eventHub = eventHub;
            this.b1DisplayTypeService = b1DisplayTypeService;
            this.geofenceService = geofenceService;
            // An empty collection is created here because RefreshCurrentVehicleGeofences updates
            // this collection in place and never assigns it.
            this.CurrentVehicleGeofences = new ObservableCollection<Geofence>();
            // The field already defaults to false, so the setter's equality check returns at once
            // and no notifications are raised here.
            this.IsConnectedToVehicle = false;
        }

        /// <summary>
        /// Upper bound of the restart lock slider. It matches the largest step, 30, that
        /// GetIntervalValue can return.
        /// </summary>
        public int RestartLockMaxValue => 30;

        /// <summary>
        /// Slider bounds for the speed limit, in kph or mph depending on the unit setting read when
        /// the vehicle was first loaded.
        /// </summary>
        public int MaxSpeedMaxValue
        {
            get
            {
                return this.maxSpeedMaxValue;
            }
            set
            {
                if (this.maxSpeedMaxValue == value)
                {
                    return;
                }

                this.maxSpeedMaxValue = value;
                this.RaisePropertyChanged();
            }
        }

        public int MaxSpeedMinValue
        {
            get
            {
                return this.maxSpeedMinValue;
            }
            set
            {
                if (this.maxSpeedMinValue == value)
                {
                    return;
                }

                this.maxSpeedMinValue = value;
                this.RaisePropertyChanged();
            }
        }

        public int RestartLockValue
        {
            get
            {
                return this.restartLockValue;
            }

            set
            {
                if (this.restartLockValue == value)
                {
                    return;
                }

                this.restartLockValue = value;
                this.RaisePropertyChanged();
            }
        }

        public int MaxSpeedValue
        {
            get
            {
                return this.maxSpeedValue;
            }

            set
            {
                if (this.maxSpeedValue == value)
                {
                    return;
                }

                this.maxSpeedValue = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Labels for the slider ends. They hold the bound number followed by a unit suffix, such
        /// as "40 kph".
        /// </summary>
        public string MaxSpeedMaxText
        {
            get
            {
                return this.maxSpeedMaxText;
            }

            set
            {
                if (this.maxSpeedMaxText == value)
                {
                    return;
                }

                this.maxSpeedMaxText = value;
                this.RaisePropertyChanged();
            }
        }

        public string MaxSpeedMinText
        {
            get
            {
                return this.maxSpeedMinText;
            }

            set
            {
                if (this.maxSpeedMinText == value)
                {
                    return;
                }

                this.maxSpeedMinText = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// A new command is built on every read. It snaps the slider value to a step (for example
        /// 17 becomes 20), stores that step on the vehicle, saves it, and tags an analytics event.
        /// The save here calls the garage service directly, without the network-exception filter in
        /// UpsertCurrentVehicleInGarage, and it does not set HasMadeChangesSinceLastSync.
        /// </summary>
        public ICommand RestartLockCommand
        {
            get
            {
                return new CommandEx(async () =>
                {
                    int finalValue = GetIntervalValue(this.RestartLockValue);
                    this.RestartLockValue = finalValue;
                    this.currentVehicle.VehicleIntegrationProperties.RestartLockDelay = finalValue;
                    // The save is awaited before tagging, so the analytics event is only sent once
                    // the save has finished without throwing.
                    await this.garageService.UpsertVehicle(this.currentVehicle, true, false);

                    var eventValues = new Dictionary<string, string>();
                    eventValues.Add("Lockout Time", finalValue.ToString(CultureInfo.InvariantCulture));
                    App.Localytics.TagEvent(AnalyticsEventTags.YouthPage.SetRestartLockDelay, eventValues);
                });
            }
        }

        /// <summary>
        /// Stores the slider value unconverted, in whatever unit the user has chosen.
        /// SetVehicleMaxSpeed converts it to mph only when pushing to the vehicle.
        /// </summary>
        public ICommand MaxSpeedCommand
        {
            get
            {
                return new CommandEx(async () =>
                {
                    this.currentVehicle.VehicleIntegrationProperties.MaxSpeed = this.MaxSpeedValue;

                    var eventValues = new Dictionary<string, string>();
                    eventValues.Add("Value", this.MaxSpeedValue.ToString(CultureInfo.InvariantCulture));
                    App.Localytics.TagEvent(AnalyticsEventTags.YouthPage.SetSpeedLimit, eventValues);

                    await this.UpsertCurrentVehicleInGarage();

                    // Set after the save so the status text switches to "ready to sync changes"
                    // only once the vehicle has been stored.
                    this.HasMadeChangesSinceLastSync = true;
                });
            }
        }

        public IFeatureService FeatureService
        {
            get
            {
                return this.featureService;
            }

            private set
            {
                if (Equals(this.featureService, value))
                {
                    return;
                }

                this.featureService = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// List of geofences for the current vehicle
        /// </summary>
        public ObservableCollection<Geofence> CurrentVehicleGeofences
        {
            get => this.currentVehicleGeofences;

            set
            {
                // Compares by reference, so a new collection with the same items still counts as a
                // change. CanAddGeofenceForVehicle is notified because it depends on the count.
                if (Equals(this.CurrentVehicleGeofences, value))
                {
                    return;
                }

                this.currentVehicleGeofences = value;
                this.RaisePropertyChanged(nameof(this.CanAddGeofenceForVehicle));
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// List of geofences for the current vehicle to be displayed.
        /// </summary>
        public ObservableCollection<GeofenceDataWrapper> GeofenceDisplayList
        {
            get => this.geofenceDisplayList;

            private set
            {
                if (Equals(this.GeofenceDisplayList, value))
                {
                    return;
                }

                this.geofenceDisplayList = value;
                this.RaisePropertyChanged();
            }
        }

        public GaugeState GaugeStateInformation
        {
            // A new instance arrives when returning from passcode entry. The scan/disconnect
            // command is notified along with it.
            get => this.gaugeStateInformation;

            set
            {
                if (Equals(this.gaugeStateInformation, value))
                {
                    return;
                }

                this.gaugeStateInformation = value;
                this.RaisePropertyChanged(nameof(this.StopScanningAndDisconnectCommand));
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Display the Edit Passcode Button
        /// </summary>
        public bool DisplayEditPasscode
        {
            // The button is hidden only when the page is ready to sync and the gauge reports no
            // passcode. For example, connected with the status read and IsPasscodeSet false gives
            // false; not yet connected gives true.
            get
            {
                if (!this.IsReadyToSync)
                {
                    return true;
                }

                if (this.IsPasscodeSet)
                {
                    return true;
                }

                return false;
            }
        }

        public ObservableCollection<Geofence> AllGeofences
        {
            get => this.allGeofences;

            private set
            {
                if (Equals(this.AllGeofences, value))
                {
                    return;
                }

                this.allGeofences = value;
                // Re-filtering runs before the change notification so bindings on the per-vehicle
                // lists already see data that matches the new master list.
                this.RefreshCurrentVehicleGeofences();
                this.RaisePropertyChanged();
            }
        }

        public bool CanAddGeofenceForVehicle
        {
            get
            {
                // The limit of three matches the three geofence slots written by
                // PushSettingsToVehicle. A null list counts as having room.
                return this.CurrentVehicleGeofences == null || this.CurrentVehicleGeofences.Count() < 3;
            }
        }

        public CommandEx PushOrUnlockCommand
        {
            get
            {
                // Built once and cached. IsPushingToVehicle guards against a second push starting
                // while one is running.
                return this.pushOrUnlockCommand ??
                       (this.pushOrUnlockCommand = new CommandEx(async () =>
                       {
                           if (this.IsPushingToVehicle)
                           {
                               return;
                           }

                           // A false flag on the shared gauge state sends the user to passcode
                           // entry instead of pushing. OnNavigatedTo later re-runs this command
                           // when the returned state is flagged DoesNeedSync and has a passcode.
                           if (!this.GaugeStateInformation.IsPasscodeSet)
                           {
                               // If we are connected to the vehicle and the passcode is set but not entered, prompt the user to enter it.
                               this.GaugeStateInformation.IsAttemptingUnlock = true;
                               // Navigate to the passcode to ask for passcode only
                               await this.NavigateTo<EnterPasscodePageModel>(new EnterPasscodePageModelArguments(this.GaugeStateInformation));
                           }
                           else
                           {
                               var confirm = await ConfirmCanPushToVehicle();
                               if (confirm)
                               {
                                   // Set before the push and cleared in finally, so the status
                                   // text shows syncing during the push and the guard is released
                                   // even if the sequence throws.
                                   this.IsPushingToVehicle = true;
                                   try
                                   {
                                       await BeginPushToVehicleSequence();
                                   }
                                   finally
                                   {
                                       this.IsPushingToVehicle = false;
                                   }
                               }
                           }
                       }));
            }
        }

        /// <summary>
        /// Checks run in order: user confirmation, live connection, then a call to the vehicle
        /// asking whether it is moving. Declining the dialog returns false silently; the other two
        /// failures show an alert first. The moving check is only sent over Bluetooth once the
        /// first two pass.
        /// </summary>
        private async Task<bool> ConfirmCanPushToVehicle()
        {
            var confirm = await this.dialogService.ConfirmAsync(
            StringResources.GeofenceVehicleSettingsPageModelOverwriteAllSettings,
            StringResources.GeofenceEditPageModelConfirmDeleteTitle);

            if (!confirm)
            {
                return false;
            }

            if (!this.IsConnectedToVehicle)
            {
                await this.dialogService.AlertAsync(
                StringResources.YouthPageModelErrorSyncingMessage,
                StringResources.YouthPageModelErrorSyncingTitle);
                return false;
            }

            var isVehicleMoving = await this.miniZeusService.IsVehicleMoving();
            if (isVehicleMoving)
            {
                await this.dialogService.AlertAsync(
                StringResources.YouthPageModelVehicleMovingAlertText,
                StringResources.YouthPageModelVehicleMovingAlertTitle);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pushes every setting, then records the sync time, saves the vehicle, clears the
        /// pending-change flag and schedules a later status refresh. Only after that are
        /// per-setting errors reported. Any exception is logged, shown as a sync error and tagged,
        /// and is not rethrown to the command.
        /// </summary>
        private async Task BeginPushToVehicleSequence()
        {
            try
            {
                var results = await this.PushSettingsToVehicle();

                // If user canceled the push, no need to update last sync time or alert user, just cleanup and get out.
                if (!this.IsPushingToVehicle)
                {
                    // IsPushingToVehicle can be cleared during the push by other code;
                    // MiniZeusService_ConnectedToVehicleAsync clears it on every connection event.
                    // When it is cleared, the sync time is not recorded.
                    return;
                }

                // The sync time is stored and saved before any error dialogs, so a push where some
                // writes failed still counts as synced.
                this.CurrentVehicle.LastSync = SyncTime.UtcNow;
                await this.UpsertCurrentVehicleInGarage();
                this.HasMadeChangesSinceLastSync = false;
                // Raised explicitly because LastSync lives on the vehicle, whose change does not
                // reach this page model's notifications.
                this.RaisePropertyChanged(nameof(this.SyncStatusText));

                // Change LastSync value in 3 min
                ChangeLastSyncValueIn3Min();

                // Errors are shown after the save, so the dialog waits on the user while the
                // vehicle is already stored.
                await results.NotifyUserOfAnyErrors(this.dialogService);
                results.ReportResultToLocalytics();

                // If unlocked, we can clear out the password
                if (!await this.miniZeusService.IsGaugeUnlocked())
                {
                    this.GaugeStateInformation.ClearUserEnteredPasscode();
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Error pushing settings to youth vehicle.");
                await this.dialogService.AlertAsync(
                StringResources.YouthPageModelErrorSyncingMessage,
                StringResources.YouthPageModelErrorSyncingTitle);

                App.Localytics.TagEvent(AnalyticsEventTags.YouthPage.FailedPushToVehicle);
            }
        }

        /// <summary>
        /// Sends settings one after another with the same passcode, adding each result under a
        /// fixed key. Writes continue after one of them reports a failure; only an exception stops
        /// the sequence. Lockout and helmet writes are sent only when those features apply to the
        /// vehicle; the speed limit and geofence slots are always written.
        /// </summary>
        private async Task<PushToVehicleResult> PushSettingsToVehicle()
        {
            var result = new PushToVehicleResult();
            var passcode = this.GaugeStateInformation.UserEnteredPasscode;

            // Uses the display-type rule, not the vehicle's pincode flag, to decide whether the
            // lockout write is sent at all.
            if (this.IsStartLockoutEnabled)
            {
                var lockoutStatus = await this.SetVehicleLockout(passcode);
                result.AddResponseMessage(lockoutStatus, "RequirePin");
            }

            if (this.IsVehicleHelmetAware)
            {
                var helmetRequiredStatus = await this.SetHelmetRequired(passcode);
                result.AddResponseMessage(helmetRequiredStatus, "HelmetRequired");

                var helmetNotDetectedBehaviorStatus = await this.SetHelmetNotDetectedBehavior(passcode);
                result.AddResponseMessage(helmetNotDetectedBehaviorStatus, "HelmetNotDetectedBehavior");
            }

            var maxSpeedStatus = await this.SetVehicleMaxSpeed(passcode);
            result.AddResponseMessage(maxSpeedStatus, "MaxSpeed");

            if (this.CurrentVehicleGeofences.Any())
            {
                // Slots follow the order of CurrentVehicleGeofences, which is sorted by creation
                // date, so the oldest geofence goes to slot 1.
                var geofenceSlotNumber = 1; // MiniZeus's indexing is 1-based, not 0-based
                foreach (var geofence in this.CurrentVehicleGeofences)
                {
                    var setGeofenceResult = await this.miniZeusService.SetGeofence(geofenceSlotNumber, geofence, this.CurrentVehicle, passcode);
                    result.AddResponseMessage(setGeofenceResult, "Geofence" + geofenceSlotNumber);
                    geofenceSlotNumber++;
                }

                // Must follow the slot writes, because SetSelectedGeofence picks the active
                // geofence by its position in the same ordered list.
                var setSelectedGeofenceResult = await this.SetSelectedGeofence(passcode);
                result.AddResponseMessage(setSelectedGeofenceResult, "SelectedGeofence");

                // For Youth Geofencing v1, each Vehicle can have 1-3 Geofences.
                // MiniZeus has 3 geofence slots.  As geofences are removed from a Vehicle,
                // We want to ensure they are no longer assigned to a MiniZeus slot
                if (geofenceSlotNumber == 2 || geofenceSlotNumber == 3)
                {
                    // geofenceSlotNumber is the first unused slot here. With one geofence it ends
                    // at 2, so slots 2 and 3 are cleared; with two it ends at 3; with three it
                    // ends at 4 and nothing is cleared because every slot is in use.
                    var clearGeofenceResult = await this.youthService.ClearUnusedGeofenceSlots(passcode, geofenceSlotNumber);
                    result.AddResponseMessage(clearGeofenceResult, "ClearGeofences");
                }
            }
            else
            {
                // A vehicle with no geofences gets all its slots cleared, so geofences removed in
                // the app do not stay on the vehicle.
                var clearGeofenceResult = await this.youthService.ClearAllGeofenceSlots(passcode);
                result.AddResponseMessage(clearGeofenceResult, "ClearGeofences");
            }

            return result;
        }

        /// <summary>
        /// Handles taps on the geofence list. Anything other than a GeofenceDataWrapper is ignored.
        /// The add row opens the add page only while under the three-geofence limit. An existing
        /// row opens the edit page with that geofence's per-vehicle data; that data is null if no
        /// entry matches the geofence Guid.
        /// </summary>
        private async Task AddOrEditGeofence(object obj)
        {
            if (obj is GeofenceDataWrapper wrapper)
            {
                if (wrapper.AddGeofenceOption)
                {
                    if (this.CanAddGeofenceForVehicle)
                    {
                        App.Localytics.TagEvent(AnalyticsEventTags.YouthPage.TapAddGeofence);

                        var args = new EditGeofenceArguments(this.CurrentVehicle);
                        await this.NavigateToModal<AddGeofenceSpeedLimitPageModel>(args);
                    }
                    else
                    {
                        await this.dialogService.AlertAsync(
                        StringResources.AreaLimitReachedDialogMessage,
                        StringResources.AreaLimitReachedDialogTitle);
                    }
                }
                else
                {
                    var geofence = wrapper.GeofenceObject;
                    var ygdata = this.CurrentVehicle.VehicleIntegrationProperties.YouthGeofenceData.FirstOrDefault(g => g.GeofenceId == geofence.Guid);
                    var parameterToPass = new EditGeofenceArguments(this.CurrentVehicle, ygdata, geofence, true) { GeofenceModified = false };
                    await this.NavigateToModal<GeofenceEditPageModel>(parameterToPass);
                }
            }
        }

        public CommandEx GeofenceOptionsCommand
        {
            get
            {
                return this.editGeofenceCommand ??
                       (this.editGeofenceCommand = new CommandEx(async obj =>
                   {
                       // The command parameter is the tapped list item, which AddOrEditGeofence
                       // checks for type.
                       await this.AddOrEditGeofence(obj);
                   }));
            }
        }

        public CommandEx EditPasscodeCommand
        {
            get
            {
                return this.editPasscodeCommand ??
                       (this.editPasscodeCommand = new CommandEx(async () =>
                   {
                       // Starts as an already completed task, so the final await is harmless if
                       // neither branch assigns a navigation.
                       var task = Task.CompletedTask;

                       // Opens the create-new flow when the gauge reports no passcode, or when
                       // both the gauge and the shared state have one. When only the gauge has
                       // one, it opens plain entry so the user can first supply the existing
                       // passcode.
                       if ((this.IsPasscodeSet && this.GaugeStateInformation.IsPasscodeSet) || !this.IsPasscodeSet)
                       {
                           // Go to create a new passcode
                           task = this.NavigateTo<EnterPasscodePageModel>(
                           new EnterPasscodePageModelArguments(this.GaugeStateInformation, PasscodePageState.EnterNew));
                           // Navigation is started first and awaited only after the analytics tag,
                           // so tagging does not wait on the page transition.
                           App.Localytics.TagEvent(AnalyticsEventTags.YouthPage.TapCreatePasscode);
                       }
                       else if (this.IsPasscodeSet && !this.GaugeStateInformation.IsPasscodeSet)
                       {
                           task = this.NavigateTo<EnterPasscodePageModel>(new EnterPasscodePageModelArguments(this.GaugeStateInformation));
                           App.Localytics.TagEvent(AnalyticsEventTags.YouthPage.TapChangePasscode);
                       }

                       await task;
                   }));
            }
        }

        public CommandEx SetEngineLockoutCommand
        {
            get
            {
                return this.setEngineLockoutCommand ??
                       (this.setEngineLockoutCommand = new CommandEx(async () =>
                   {
                       // The editor only opens while a restart delay exists, that is while the
                       // pincode toggle is on. Changes are marked as pending before the modal is
                       // even shown.
                       if (this.CurrentVehicle.VehicleIntegrationProperties.RestartLockDelay != null)
                       {
                           var navigateTask = this.NavigateToModal<EngineLockoutEditPageModel>(this.CurrentVehicle);
                           this.HasMadeChangesSinceLastSync = true;

                           await navigateTask;
                       }
                   }));
            }
        }

        public CommandEx UpdateCurrentVehicleCommand
        {
            get
            {
                return this.updateCurrentVehicleCommand ??
                       (this.updateCurrentVehicleCommand = new CommandEx(async () =>
                   {
                       await this.UpsertCurrentVehicleInGarage();
                   }));
            }
        }

        public CommandEx SetMaxSpeedCommand
        {
            get
            {
                return this.setMaxSpeedCommand ??
                       (this.setMaxSpeedCommand = new CommandEx(async () =>
                   {
                       // The editor opens only while a speed limit is set. The arguments carry the
                       // range in mph regardless of the unit setting.
                       if (this.CurrentVehicle.VehicleIntegrationProperties.MaxSpeed != null)
                       {
                           var editSpeedArguments = this.CreateEditSpeedArguents();

                           await this.NavigateToModal<EditSpeedPageModel>(editSpeedArguments);
                       }
                   }));
            }
        }

        public CommandEx SetHelmetBehaviorCommand
        {
            get
            {
                return this.setHelmetBehaviorCommand ??
                       (this.setHelmetBehaviorCommand = new CommandEx(async () =>
                   {
                       await this.NavigateToModal<HelmetBehaviorPageModel>(this.CurrentVehicle);
                   }));
            }
        }

        public CommandEx DoneCommand
        {
            get
            {
                return this.doneCommand ??
                       (this.doneCommand = new CommandEx(async () =>
                   {
                       // Hiding the page first disconnects, syncs the garage and drops the hub
                       // subscriptions through the IsPageVisible setter, then navigates back.
                       this.IsPageVisible = false;
                       await this.GoBack();
                   }, "Youth Done Tap"));
            }
        }

        public CommandEx StartScanningForCurrentYouthVehicleCommand
        {
            get
            {
                return this.startScanningForNearbyYouthVehiclesCommand ??
                       (this.startScanningForNearbyYouthVehiclesCommand = new CommandEx(() =>
                   {
                       try
                       {
                           // Returns silently when Bluetooth is off or no vehicle is loaded, so no
                           // spinner is shown in those cases.
                           if (this.miniZeusService.IsBluetoothAdapterOff())
                           {
                               return;
                           }

                           if (this.CurrentVehicle == null)
                           {
                               return;
                           }

                           this.StartConnectingSpinner();

                           // Scanning by the advertised device name is preferred once a connection
                           // has stored it on the vehicle; otherwise the VIN is used.
                           if (!string.IsNullOrWhiteSpace(this.CurrentVehicle.AdvertisedBleDeviceName))
                           {
                               this.miniZeusService.ScanForRensarenBleVehicleAndConnect(this.CurrentVehicle.AdvertisedBleDeviceName);
                           }
                           else
                           {
                               this.miniZeusService.ScanForRensarenBleVehicleAndConnect(vin: this.CurrentVehicle.Vin);
                           }
                       }
                       catch (Exception ex)
                       {
                           this.Log().Error(ex, "Failed to scan for youth vehicle.");
                           // A scan that fails to start stops the spinner at once instead of
                           // leaving it for the 30-second timeout.
                           this.CancelConnectingSpinner();
                       }
                   }));
            }
        }

        public CommandEx StopScanningAndDisconnectCommand
        {
            get
            {
                return this.stopScanningAndDisconnectCommand ??
                       (this.stopScanningAndDisconnectCommand = new CommandEx(() =>
                  {
                      // The spinner is cancelled before disconnecting so the status does not keep
                      // showing "looking for vehicle".
                      this.CancelConnectingSpinner();
                      this.miniZeusService.StopScanningForDevices();
                      // A true result from Disconnect is taken as disconnected and leaves
                      // IsConnectedToVehicle false.
                      this.IsConnectedToVehicle = !this.miniZeusService.Disconnect();
                      // Passcode flags are reset so the next connection must read the gauge's
                      // passcode status again before the page is ready to sync.
                      this.IsPasscodeStatusRead = false;
                      this.IsPasscodeSet = false;
                      if (this.GaugeStateInformation != null)
                      {
                          this.GaugeStateInformation.ClearUserEnteredPasscode();
                      }
                  }));
            }
        }

        public Vehicle CurrentVehicle
        {
            get
            {
                return this.currentVehicle;
            }

            // Raises every property computed from the vehicle, then re-filters geofences for the
            // new vehicle. Because the comparison is by reference, assigning the same vehicle
            // object does nothing.
            private set
            {
                if (Equals(this.currentVehicle, value))
                {
                    return;
                }

                this.currentVehicle = value;
                this.RaisePropertyChanged(nameof(this.StartScanningForCurrentYouthVehicleCommand));
                this.RaisePropertyChanged(nameof(this.IsMaxSpeedSet));
                this.RaisePropertyChanged(nameof(this.IsPincodeRequired));
                this.RaisePropertyChanged(nameof(this.IsHelmetRequired));
                this.RaisePropertyChanged(nameof(this.HelmetDetectionBehaviorText));
                this.RaisePropertyChanged(nameof(this.IsVehicleHelmetAware));
                this.RaisePropertyChanged(nameof(this.IsStartLockoutEnabled));
                this.RaisePropertyChanged(nameof(this.DisplayStartLockoutRow));
                this.RaisePropertyChanged(nameof(this.SyncStatusText));
                this.RaisePropertyChanged();

                this.RefreshCurrentVehicleGeofences();
            }
        }

        public bool IsMaxSpeedSet
        {
            get
            {
                // Computed from the vehicle's properties; false when no vehicle or no properties
                // are loaded.
                return this.CurrentVehicle?.VehicleIntegrationProperties?.IsMaxSpeedSet ?? false;
            }

            // Turning the toggle on stores a starting limit of 10 in the user's current units;
            // turning it off clears the limit to null. The save runs through
            // UpdateCurrentVehicleCommand and is not awaited. A change notification is raised even
            // when no vehicle is loaded, so a bound switch reads back the computed value.
            set
            {
                if (this.IsMaxSpeedSet == value)
                {
                    return;
                }

                // if we aren't set up, then don't do anything
                if (this.CurrentVehicle == null)
                {
                    // do nothing
                }

                // we are set up
                else
                {
                    // if there is no value for VehicleIntegrationProperties, set it up
                    if (this.CurrentVehicle.VehicleIntegrationProperties == null)
                    {
                        // Unlike the other toggles, this one creates missing integration
                        // properties so the limit can be stored.
                        this.CurrentVehicle.VehicleIntegrationProperties = new VehicleIntegrationProperties();
                    }

                    // if we are not equal, then set the value
                    if (this.CurrentVehicle.VehicleIntegrationProperties.IsMaxSpeedSet != value)
                    {
                        this.CurrentVehicle.VehicleIntegrationProperties.MaxSpeed = value == false ? new int?() : 10;

                        this.UpdateCurrentVehicleCommand.Execute(null);
                        this.HasMadeChangesSinceLastSync = true;

                        var eventValues = new Dictionary<string, string>();
                        eventValues.Add("Value", value ? "ON" : "OFF");
                        App.Localytics.TagEvent(AnalyticsEventTags.YouthPage.ToggleMaximumSpeed, eventValues);
                    }
                }


                this.RaisePropertyChanged();
            }
        }

        public bool IsPincodeRequired
        {
            get
            {
                return this.CurrentVehicle?.VehicleIntegrationProperties?.IsPincodeRequired ?? false;
            }

            set
            {
                if (this.IsPincodeRequired == value)
                {
                    return;
                }

                // we are set up
                if (this.CurrentVehicle?.VehicleIntegrationProperties != null)
                {
                    // if we are not equal, then set the value
                    if (this.CurrentVehicle?.VehicleIntegrationProperties?.IsPincodeRequired != value)
                    {
                        // This toggle is driven through the restart delay value: off stores null,
                        // on stores the default of 5.
                        this.CurrentVehicle.VehicleIntegrationProperties.RestartLockDelay = value == false ? new int?() : RestartLockDelayDefaultValue;

                        this.UpdateCurrentVehicleCommand.Execute(null);
                        this.HasMadeChangesSinceLastSync = true;
                        var eventValues = new Dictionary<string, string>();
                        eventValues.Add("Value", value ? "ON" : "OFF");
                        App.Localytics.TagEvent(AnalyticsEventTags.YouthPage.ToggleRestartLockDelay, eventValues);
                    }
                }

                // Raised even when nothing was stored, so a switch flipped without loaded
                // properties reads back false.
                this.RaisePropertyChanged();
            }
        }

        public bool IsHelmetRequired
        {
            get
            {
                return this.CurrentVehicle?.VehicleIntegrationProperties?.IsHelmetRequired ?? false;
            }

            set
            {
                if (this.IsHelmetRequired == value)
                {
                    return;
                }

                // we are set up
                if (this.CurrentVehicle?.VehicleIntegrationProperties != null)
                {
                    // if we are not equal, then set the value
                    if (this.CurrentVehicle.VehicleIntegrationProperties.IsHelmetRequired != value)
                    {
                        // The save is not awaited, so the pending-change flag and analytics tag
                        // are set at once.
                        this.CurrentVehicle.VehicleIntegrationProperties.IsHelmetRequired = value;

                        this.UpdateCurrentVehicleCommand.Execute(null);
                        this.HasMadeChangesSinceLastSync = true;

                        var eventValues = new Dictionary<string, string>();
                        eventValues.Add("Value", value ? "ON" : "OFF");
                        App.Localytics.TagEvent(AnalyticsEventTags.YouthPage.ToggleRequireHelmet, eventValues);
                    }
                }

                this.RaisePropertyChanged();
            }
        }

        public string HelmetDetectionBehaviorText
        {
            get
            {
                // Once the behavior-changed handler has stored a text, that stored text is
                // returned; until then the text is computed from the current vehicle on each read.
                return this.helmetDetectionBehaviorText ??
                       this.b1DisplayTypeService.GetHelmetDetectionBehaviorTextForVehicle(this.CurrentVehicle);
            }

            set
            {
                if (this.helmetDetectionBehaviorText == value)
                {
                    return;
                }

                this.helmetDetectionBehaviorText = value;
                this.RaisePropertyChanged();
            }
        }

        public bool IsVehicleHelmetAware
        {
            get
            {
                // Set by the helmet-service discovery handler. Its setter saves the vehicle but
                // does not mark a pending change, so discovery alone does not ask the user to
                // sync.
                return this.currentVehicle?.VehicleIntegrationProperties?.IsHelmetAware ?? false;
            }

            set
            {
                if (this.IsVehicleHelmetAware == value)
                {
                    return;
                }

                if (this.CurrentVehicle?.VehicleIntegrationProperties != null)
                {
                    if (this.currentVehicle?.VehicleIntegrationProperties?.IsHelmetAware != value)
                    {
                        this.CurrentVehicle.VehicleIntegrationProperties.IsHelmetAware = value;
                        this.UpdateCurrentVehicleCommand.Execute(null);
                    }
                }

                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Decided by the display-type service from the vehicle; this page model holds no separate
        /// state for it.
        /// </summary>
        public bool IsStartLockoutEnabled => this.b1DisplayTypeService.IsStartLockoutEnabledForVehicle(this.currentVehicle);

        /// <summary>
        /// The lockout row appears only when the passcode button would show and the display type
        /// supports lockout.
        /// </summary>
        public bool DisplayStartLockoutRow => this.DisplayEditPasscode && this.IsStartLockoutEnabled;

        public bool IsConnectedToVehicle
        {
            get => this.isConnectedToVehicle;

            set
            {
                if (this.isConnectedToVehicle == value)
                {
                    return;
                }

                // Each listed property reads IsConnectedToVehicle directly or through
                // IsReadyToSync, so all are refreshed together.
                this.isConnectedToVehicle = value;
                this.RaisePropertyChanged(nameof(this.StartScanningForCurrentYouthVehicleCommand));
                this.RaisePropertyChanged(nameof(this.IsReadyToSync));
                this.RaisePropertyChanged(nameof(this.DisplayEditPasscode));
                this.RaisePropertyChanged(nameof(this.DisplayStartLockoutRow));
                this.RaisePropertyChanged(nameof(this.SyncStatusText));
                this.RaisePropertyChanged(nameof(this.SyncStatusBackgroundColor));
                this.RaisePropertyChanged(nameof(this.ShowConnectingSpinner));
                this.RaisePropertyChanged(nameof(this.IsSyncButtonEnabled));
                this.RaisePropertyChanged();
            }
        }

        public bool IsPasscodeStatusRead
        {
            get => this.isPasscodeStatusRead;

            set
            {
                if (this.isPasscodeStatusRead == value)
                {
                    return;
                }

                this.isPasscodeStatusRead = value;
                // The same set as the connection setter, except the sync button, which does not
                // depend on the read flag.
                this.RaisePropertyChanged(nameof(this.IsReadyToSync));
                this.RaisePropertyChanged(nameof(this.DisplayEditPasscode));
                this.RaisePropertyChanged(nameof(this.DisplayStartLockoutRow));
                this.RaisePropertyChanged(nameof(this.SyncStatusText));
                this.RaisePropertyChanged(nameof(this.SyncStatusBackgroundColor));
                this.RaisePropertyChanged(nameof(this.ShowConnectingSpinner));
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Ready only after both a live connection and the passcode-status read that follows it.
        /// </summary>
        public bool IsReadyToSync => this.IsPasscodeStatusRead && this.IsConnectedToVehicle;

        public bool IsLoading
        {
            get
            {
                return this.isLoading;
            }

            private set
            {
                if (this.isLoading == value)
                {
                    return;
                }

                this.isLoading = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Picks the first matching state in priority order: Bluetooth off or unknown (or an error
        /// reading its status), searching, syncing, ready with pending changes, time since last
        /// sync, ready with no sync yet. Anything else, including connected with the passcode
        /// status not yet read, shows not connected.
        /// </summary>
        public string SyncStatusText
        {
            get
            {
                // if bluetooth is off
                try
                {
                    if (CrossBleAdapter.Current.Status == AdapterStatus.PoweredOff || CrossBleAdapter.Current.Status == AdapterStatus.Unknown)
                    {
                        return StringResources.YouthTabEnableBluetooth;
                    }
                }
                catch
                {
                    return StringResources.YouthTabEnableBluetooth;
                }

                // if we are looking for the vehicle
                if (this.ShowConnectingSpinner)
                {
                    return StringResources.YouthPageSyncStatusLookingForVehicle;
                }

                // if we are connected to the vehicle
                if (this.IsConnectedToVehicle)
                {
                    // if we are pushing to the vehicle, we are syncing!
                    if (this.IsPushingToVehicle)
                    {
                        return StringResources.YouthTabSyncing;
                    }

                    // if we are ready to sync
                    if (this.IsReadyToSync)
                    {
                        // if we have made changes since last sync
                        if (this.HasMadeChangesSinceLastSync)
                        {
                            return StringResources.YouthTabReadyToSyncChanges;
                        }

                        // if we are synced. Show the last time it sync'd
                        if (this.CurrentVehicle.LastSync.HasValue)
                        {
                            // The age is worked out on every read; ChangeLastSyncValueIn3Min
                            // raises a refresh after a sync so the text moves on from "just now".
                            var lastSync = this.CurrentVehicle.LastSync.Value;
                            var difference = SyncTime.UtcNow - lastSync;

                            // Over seven days, weeks are rounded up: 8 days gives 1 week remainder
                            // 1, shown as 2 weeks; 14 days gives exactly 2 weeks. Exactly 7 days
                            // falls through to the days branch and shows 7 days.
                            if (difference.Days > 7)
                            {
                                int weeks = difference.Days / 7;
                                if (difference.Days % 7 != 0)
                                {
                                    weeks++;
                                }

                                var weekTag = weeks == 1
                                                  ? StringResources.WeekAgo
                                                  : StringResources.WeeksAgo;
                                return string.Format(
                                "{0} {1} {2}", StringResources.YouthTabLastSynced, weeks, weekTag);
                            }

                            if (difference.Days > 0)
                            {
                                var dayTag = difference.Days == 1
                                                 ? StringResources.RidingConditionsDayAgo
                                                 : StringResources.RidingConditionsDaysAgo;

                                return string.Format(
                                "{0} {1} {2}", StringResources.YouthTabLastSynced, difference.Days, dayTag);
                            }

                            // Uses TimeSpan components, so after the day check Hours is 0 to 23
                            // and Minutes 0 to 59; 1 hour 40 minutes shows 1 hour.
                            if (difference.Hours > 0)
                            {
                                var hourTag = difference.Hours == 1
                                                  ? StringResources.RidingConditionsHourAgo
                                                  : StringResources.RidingConditionsHoursAgo;
                                return string.Format(
                                "{0} {1} {2}",
                                StringResources.YouthTabLastSynced,
                                difference.Hours,
                                hourTag);
                            }

                            if (difference.Minutes > 0)
                            {
                                var minuteTag = difference.Minutes == 1
                                                    ? StringResources.MinuteAgo
                                                    : StringResources.MinutesAgo;
                                return string.Format(
                                "{0} {1} {2}",
                                StringResources.YouthTabLastSynced,
                                difference.Minutes,
                                minuteTag);
                            }

                            // Under one minute, including a clock slightly ahead of the stored
                            // time, reads as just now.
                            return StringResources.YouthTabLastSynced + " " + StringResources.YouthTabJustNow;
                        }
                        else
                        {
                            return StringResources.YouthTabReadyToSync;
                        }
                    }
                }

                return StringResources.YouthTabNotConnected;
            }
        }

        public bool HasMadeChangesSinceLastSync
        {
            get
            {
                return this.hasMadeChangesSinceLastSync;
            }

            // Only this page model sets the flag; it is cleared after a successful push.
            private set
            {
                if (this.hasMadeChangesSinceLastSync == value)
                {
                    return;
                }

                this.hasMadeChangesSinceLastSync = value;
                this.RaisePropertyChanged(nameof(this.SyncStatusText));
                this.RaisePropertyChanged(nameof(this.SyncStatusBackgroundColor));
                this.RaisePropertyChanged();
            }
        }

        public bool IsPasscodeSet
        {
            get
            {
                return this.isPasscodeSet;
            }

            set
            {
                if (this.isPasscodeSet == value)
                {
                    return;
                }

                this.isPasscodeSet = value;
                this.RaisePropertyChanged(nameof(this.DisplayEditPasscode));
                this.RaisePropertyChanged(nameof(this.DisplayStartLockoutRow));
                this.RaisePropertyChanged(nameof(this.IsSyncButtonEnabled));
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Not notified from IsPasscodeStatusRead; it updates when IsPasscodeSet or the connection
        /// changes.
        /// </summary>
        public bool IsSyncButtonEnabled => this.IsPasscodeSet && this.IsConnectedToVehicle;

        public Color SyncStatusBackgroundColor
        {
            get
            {
                // The color follows IsReadyToSync and not plain connection, so a connected vehicle
                // whose passcode status is still unread shows the disabled color.
                if (this.IsReadyToSync)
                {
                    if (this.HasMadeChangesSinceLastSync)
                    {
                        return ColorPalette.SyncStatusHasChangesBackgroundColor;
                    }
                    return ColorPalette.SyncStatusEnableBackgroundColor;
                }
                else
                {
                    return ColorPalette.SyncStatusDisableBackgroundColor;
                }
            }
        }

        public bool IsPushingToVehicle
        {
            get
            {
                return this.isPushingToVehicle;
            }

            set
            {
                if (this.isPushingToVehicle == value)
                {
                    return;
                }

                this.isPushingToVehicle = value;
                // The status text depends on this flag while connected, so it is notified on every
                // change.
                this.RaisePropertyChanged(nameof(this.SyncStatusText));
                this.RaisePropertyChanged(nameof(this.IsPushingToVehicle));
            }
        }

        public bool ShowConnectingSpinner
        {
            // The spinner is suppressed once the page is ready to sync, even if its timer has not
            // fired yet.
            get => this.showConnectingSpinner && !this.IsReadyToSync;

            private set
            {
                if (this.showConnectingSpinner == value)
                {
                    return;
                }

                this.showConnectingSpinner = value;
                this.RaisePropertyChanged(nameof(this.SyncStatusText));
                this.RaisePropertyChanged(nameof(this.ShowConnectingSpinner));
            }
        }

        public bool IsPageVisible
        {
            get
            {
                return this.isPageVisible;
            }

            // Becoming visible subscribes to service events and hub messages and starts a scan
            // unless one is running or a vehicle is connected. Becoming hidden clears the entered
            // passcode, disconnects, syncs garage items and drops hub subscriptions. Service
            // events are dropped in OnNavigatingFrom instead. The equality guard stops a repeated
            // true from subscribing twice.
            set
            {
                if (this.isPageVisible == value)
                {
                    return;
                }

                this.isPageVisible = value;
                this.RaisePropertyChanged(nameof(this.SyncStatusText));
                this.RaisePropertyChanged(nameof(this.IsPageVisible));
                if (this.isPageVisible)
                {
                    this.SubscribeToEvents();
                    this.SubscribeToMessages();

                    if (!this.miniZeusService.IsScanning && !this.IsConnectedToVehicle)
                    {
                        this.miniZeusService.WriteBLEMessagesToOutput("IsPageVisible = true, scan & connect");
                        this.StartScanningForCurrentYouthVehicleCommand.Execute(null);
                    }
                }
                else
                {
                    this.GaugeStateInformation.ClearUserEnteredPasscode();
                    this.miniZeusService.WriteBLEMessagesToOutput("User is leaving Youth Tab, disconnect");
                    this.StopScanningAndDisconnectCommand.Execute(null);

                    // Sync vehicle items in Garage Page
                    this.garageService.SynchronizeVehicleItems();
                    this.UnsubscribeFromMessages();
                }
            }
        }

        /// <summary>
        /// Wraps only geofences that have per-vehicle data on the current vehicle, keeping the
        /// input order, and adds the add-area option last when that feature is on. With an empty
        /// input the vehicle is never read, so a null vehicle is fine then.
        /// </summary>
        public ObservableCollection<GeofenceDataWrapper> GetGeofenceDisplayList(
            ObservableCollection<Geofence> geofences)
        {
            var geofenceDataWrappers = new ObservableCollection<GeofenceDataWrapper>();

            foreach (var geofence in geofences)
            {
                var ygDataWrapper = this.CurrentVehicle.VehicleIntegrationProperties.YouthGeofenceData
                        .FirstOrDefault(ygd => ygd.GeofenceId == geofence.Guid);

                if (ygDataWrapper != null)
                {
                    geofenceDataWrappers.Add(new GeofenceDataWrapper(geofence, ygDataWrapper));
                }
            }

            if (this.FeatureService.IsAreaFeatureEnabled())
            {
                geofenceDataWrappers.Add(new GeofenceDataWrapper(true));
            }

            return geofenceDataWrappers;
        }

        /// <summary>
        /// Assigning through the setter re-filters the per-vehicle lists, so callers need no
        /// separate refresh.
        /// </summary>
        public async Task RefreshAllGeofences()
        {
            var geofences = await this.geofenceService.GetGeofences();

            this.AllGeofences = new ObservableCollection<Geofence>(geofences);
        }

        public void RefreshCurrentVehicleGeofences()
        {
            // Updates the existing collection in place instead of replacing it. The creation-date
            // order set here decides slot numbers in PushSettingsToVehicle and
            // SetSelectedGeofence, so changing it changes which slot each geofence goes to.
            this.CurrentVehicleGeofences.UpdateCollection(
            this.AllGeofences.Where(
            geofence => this.CurrentVehicle?.VehicleIntegrationProperties?.YouthGeofenceData.Any(
                            ygd => ygd.GeofenceId == geofence.Guid) == true)
                        .OrderBy(g3 => g3.CreationDate.Value));

            // The display list is rebuilt as a new collection each time, raising
            // GeofenceDisplayList.
            this.GeofenceDisplayList = this.GetGeofenceDisplayList(this.CurrentVehicleGeofences);
        }

        /// <summary>
        /// The editor always gets mph bounds. The step is 2 for full-size display types and 1
        /// otherwise. The stored limit is passed as is, in the user's units.
        /// </summary>
        public EditSpeedArguments CreateEditSpeedArguents()
        {
            var maxSpeedRange = this.b1DisplayTypeService.MaxSpeedRangeForDisplayType(this.CurrentVehicle.DisplayType);
            var minSpeed = maxSpeedRange.Item1;
            var maxSpeed = maxSpeedRange.Item2;

            var maxSpeedInterval = 1;
            if (this.b1DisplayTypeService.IsFullsizeB1DisplayType(this.CurrentVehicle.DisplayType))
            {
                maxSpeedInterval = 2;
            }

            return new EditSpeedArguments(
            SpeedType.Overall,
            (int)minSpeed.MilesPerHour,
            (int)maxSpeed.MilesPerHour,
            this.CurrentVehicle.VehicleIntegrationProperties.MaxSpeed,
            maxSpeedInterval);
        }

        /// <summary>
        /// Runs on every arrival. The parameter type tells whether the user came back from
        /// passcode, speed or helmet editing, or is arriving with a vehicle Guid for the first
        /// time. After that, a gauge state flagged as needing sync starts a push, and geofences are
        /// reloaded even when there is no parameter.
        /// </summary>
        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            // Initialization comes first so the service is usable by the handlers below, which can
            // start a scan.
            this.miniZeusService.Initialize();
            if (navEventArgs?.Parameter != null)
            {
                switch (navEventArgs.Parameter)
                {
                    case EnterPasscodePageModelArguments args:
                        this.OnNavigatingBackFromPasscodeEntry(args);
                        break;

                    case EditSpeedArguments args:
                        await this.OnNavigatingBackFromMaximumSpeedEntry(args);
                        break;

                    case HelmetBehavior helmetBehavior:
                        await this.OnNavigatingBackFromHelmetBehavior(helmetBehavior);
                        break;

                    case Guid vehicleGuid:
                        this.OnNavigatingHereForFirstTime(vehicleGuid);
                        break;
                }

                if (this.GaugeStateInformation != null && this.GaugeStateInformation.DoesNeedSync)
                {
                    if (this.GaugeStateInformation.IsPasscodeSet)
                    {
                        // Cleared before the push starts so a later navigation back to this page
                        // does not push again.
                        this.GaugeStateInformation.DoesNeedSync = false;

                        // FIS on iOS has weird issues being pushed too quickly after a set command, put in a 50ms delay on iOS
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            await Task.Delay(50);
                        }

                        // The command result is not awaited here, so the push runs alongside the
                        // geofence refresh below.
                        this.PushOrUnlockCommand.Execute(null);
                    }
                }

                // The unlock attempt flag set by PushOrUnlockCommand is reset on any return with a
                // parameter.
                this.GaugeStateInformation.IsAttemptingUnlock = false;
            }

            await this.RefreshAllGeofences();
        }

        protected override Task OnNavigatingFrom(PageModelNavigationMode navMode)
        {
            // Only service events are dropped here; hub messages stay subscribed until the page is
            // hidden.
            this.UnsubscribeFromEvents();

            return base.OnNavigatingFrom(navMode);
        }

        private void OnNavigatingBackFromPasscodeEntry(EnterPasscodePageModelArguments args)
        {
            if (args.GaugeStateInformation != null)
            {
                // Takes over the instance returned by the passcode page, which holds the entered
                // passcode and the DoesNeedSync flag checked in OnNavigatedTo.
                this.GaugeStateInformation = args.GaugeStateInformation;
            }
        }

        private async Task OnNavigatingBackFromMaximumSpeedEntry(EditSpeedArguments args)
        {
            // if a speed was set, update the speed value
            if (args.SpeedType == SpeedType.Overall && this.CurrentVehicle?.VehicleIntegrationProperties?.MaxSpeed != null
                && args.SelectedSpeed != null)
            {
                this.CurrentVehicle.VehicleIntegrationProperties.MaxSpeed = args.SelectedSpeed;
                var eventValues = new Dictionary<string, string>();
                eventValues.Add("Value", args.SelectedSpeed.Value.ToString(CultureInfo.InvariantCulture));
                App.Localytics.TagEvent(AnalyticsEventTags.YouthPage.SetSpeedLimit, eventValues);

                await this.UpsertCurrentVehicleInGarage();
                this.HasMadeChangesSinceLastSync = true;
            }
        }

        /// <summary>
        /// Assumes a loaded vehicle with integration properties; the new behavior is saved and
        /// marked as pending for the next push.
        /// </summary>
        private async Task OnNavigatingBackFromHelmetBehavior(HelmetBehavior helmetBehavior)
        {
            this.CurrentVehicle.VehicleIntegrationProperties.HelmetDetectionBehavior = helmetBehavior.Behavior;
            var eventValues = new Dictionary<string, string>
            {
                ["Value"] = helmetBehavior.Behavior.ToString()
            };
            App.Localytics.TagEvent(AnalyticsEventTags.YouthPage.SetHelmetRequiredBehavior, eventValues);
            await this.UpsertCurrentVehicleInGarage();
            this.HasMadeChangesSinceLastSync = true;
        }

        /// <summary>
        /// Selects the vehicle with this Guid only if it is geofence enabled; otherwise
        /// CurrentVehicle becomes null and the setup below is skipped. IsPageVisible is still set,
        /// and the scan it triggers returns at once with no vehicle.
        /// </summary>
        private void OnNavigatingHereForFirstTime(Guid vehicleGuid)
        {
            var vehicles = this.garageService.GarageMembers.OfType<Vehicle>();
            this.CurrentVehicle = vehicles.FirstOrDefault(v => (v.Guid == vehicleGuid && v.IsGeofenceEnabled));

            if (!string.IsNullOrEmpty(this.CurrentVehicle?.DisplayType))
            {
                // Slider start values fall back to the default delay of 5 and to the minimum speed
                // when the vehicle has none stored.
                this.RestartLockValue = this.CurrentVehicle.VehicleIntegrationProperties.RestartLockDelay ??
                                        RestartLockDelayDefaultValue;

                var maxSpeedRange = this.b1DisplayTypeService.MaxSpeedRangeForDisplayType(this.CurrentVehicle.DisplayType);
                var minSpeed = maxSpeedRange.Item1;
                var maxSpeed = maxSpeedRange.Item2;

                // Bounds are truncated to whole numbers in the chosen unit. For a range stored as
                // a Speed, for example, 24.9 mph becomes 24.
                var displayInKph = User.StaticUseMetricUnits;
                if (displayInKph)
                {
                    this.MaxSpeedMaxValue = (int)maxSpeed.KilometersPerHour;
                    this.MaxSpeedMinValue = (int)minSpeed.KilometersPerHour;
                    this.MaxSpeedMaxText = $"{this.MaxSpeedMaxValue} kph";
                    this.MaxSpeedMinText = $"{this.MaxSpeedMinValue} kph";
                }
                else
                {
                    this.MaxSpeedMaxValue = (int)maxSpeed.MilesPerHour;
                    this.MaxSpeedMinValue = (int)minSpeed.MilesPerHour;
                    this.MaxSpeedMaxText = $"{this.MaxSpeedMaxValue} mph";
                    this.MaxSpeedMinText = $"{this.MaxSpeedMinValue} mph";
                }

                this.MaxSpeedValue = this.CurrentVehicle.VehicleIntegrationProperties.MaxSpeed ?? this.MaxSpeedMinValue;
            }

            // Set last so the subscriptions and scan it starts see the fully set up vehicle.
            this.IsPageVisible = true;
        }

        private async Task<MiniZeusSyncResult> SetVehicleLockout(string pin)
        {
            // The pincode flag and delay are sent together; a null delay is passed through as is.
            bool isPincodeRequired = this.CurrentVehicle.VehicleIntegrationProperties.IsPincodeRequired;
            int? restartLockDelay = this.CurrentVehicle.VehicleIntegrationProperties.RestartLockDelay;

            return await this.miniZeusService.SetVehicleLockout(isPincodeRequired, restartLockDelay, pin);
        }

        /// <summary>
        /// The stored limit is in the user's units; it is converted to mph before sending. A null
        /// limit is sent as null together with the set flag.
        /// </summary>
        private async Task<MiniZeusSyncResult> SetVehicleMaxSpeed(string pin)
        {
            bool isMaxSpeedSet = this.CurrentVehicle.VehicleIntegrationProperties.IsMaxSpeedSet;
            int? maxSpeed = this.CurrentVehicle.VehicleIntegrationProperties.MaxSpeed;
            int? maxSpeedInMPH = maxSpeed;
            if (maxSpeed != null)
            {
                maxSpeedInMPH = this.ConvertToMPH((int)maxSpeed);
            }

            return await this.miniZeusService.SetVehicleMaxSpeed(isMaxSpeedSet, maxSpeedInMPH, pin);
        }

        private async Task<MiniZeusSyncResult> SetSelectedGeofence(string pin)
        {
            var activeYouthGeofenceData = this.CurrentVehicle.VehicleIntegrationProperties.YouthGeofenceData
                    .FirstOrDefault(ygd => ygd.IsActive);

            if (activeYouthGeofenceData != null)
            {
                // The slot is the active geofence's position in the ordered list plus one. If it
                // is second, slot 2 is cast to SelectedGeofence, which relies on the enum values
                // matching slot numbers. First() expects the active geofence to be in that list.
                var geofenceSlotNumber =
                (MiniZeusService.SelectedGeofence)(this.CurrentVehicleGeofences.IndexOf(
                this.CurrentVehicleGeofences.First(g => g.Guid == activeYouthGeofenceData.GeofenceId)) + 1); // MiniZeus's indexing is 1-based, not 0-based

                return await this.miniZeusService.SetSelectedGeofence(geofenceSlotNumber, pin);
            }
            else
            {
                // When no geofence is marked active, the selection on the vehicle is explicitly
                // set to none.
                return await this.miniZeusService.SetSelectedGeofence(MiniZeusService.SelectedGeofence.None, pin);
            }
        }

        private async Task<MiniZeusSyncResult> SetHelmetRequired(string pin)
        {
            // Repeats the helmet-aware check, so the method returns a success result when called
            // for a vehicle without helmet support.
            if (this.currentVehicle.VehicleIntegrationProperties?.IsHelmetAware == true)
            {
                var isHelmetRequired = this.currentVehicle.VehicleIntegrationProperties.IsHelmetRequired;
                return await this.miniZeusService.SetHelmetRequired(isHelmetRequired, pin);
            }

            // return what a successful gague response would be
            return new MiniZeusSyncResult(true, 0, 0, "");
        }

        private async Task<MiniZeusSyncResult> SetHelmetNotDetectedBehavior(string pin)
        {
            if (this.currentVehicle.VehicleIntegrationProperties?.IsHelmetAware == true)
            {
                var helmetDetectionBehavior = this.currentVehicle.VehicleIntegrationProperties.HelmetDetectionBehavior;
                return await this.miniZeusService.SetHelmetNotDetectedBehavior(helmetDetectionBehavior, pin);
            }

            // return what a successful gague response would be
            return new MiniZeusSyncResult(true, 0, 0, "");
        }

        /// <summary>
        /// Converts a speed to MPH that is in units set in the app. So if we want the speed in KPH, convert from MPH to KPH before calling this method.
        /// </summary>
        /// <param name="maxSpeed"></param>
        /// <returns></returns>
        private int ConvertToMPH(int maxSpeed)
        {
            // When metric is on, the value is treated as kph and rounded up in mph. For example 40
            // kph is about 24.85 mph and becomes 25, so the limit sent is never below the chosen
            // speed. Otherwise it is returned unchanged.
            var maxSpeedInMPH = maxSpeed;

            if (User.StaticUseMetricUnits)
            {
                maxSpeedInMPH = (int)Math.Ceiling(Speed.InKilometersPerHour(maxSpeed).MilesPerHour);
            }

            return maxSpeedInMPH;
        }

        private void OnAppStateChangedMessage(AppStateChangedMessage message)
        {
            // Going to the background always disconnects and syncs the garage. Coming back rescans
            // only if this page is still the visible one.
            if (!message.IsForeground)
            {
                // Sync vehicle items in Garage Page
                this.StopScanningAndDisconnectCommand.Execute(null);
                this.garageService.SynchronizeVehicleItems();
            }
            else
            {
                if (message.IsForeground && this.IsPageVisible)
                {
                    this.StartScanningForCurrentYouthVehicleCommand.Execute(null);
                }
            }
        }

        private void OnUseMetricChangedMessage(UseMetricChangedMessage msg)
        {
            if (this.CurrentVehicle == null)
            {
                return;
            }

            // Setting 0 and then the original value makes two real changes, so change
            // notifications on that setter can fire and bindings redraw the limit in the new units
            // without the stored number changing.
            var speed = this.CurrentVehicle.VehicleIntegrationProperties.MaxSpeed;
            this.CurrentVehicle.VehicleIntegrationProperties.MaxSpeed = 0;
            this.CurrentVehicle.VehicleIntegrationProperties.MaxSpeed = speed;

            foreach (var geofenceDataWrapper in this.GeofenceDisplayList)
            {
                // The same swap trick for each list row: a blank instance is assigned and then the
                // original, so bound distance and speed values are redrawn in the new units.
                var ydata = geofenceDataWrapper.YouthGeofenceData;

                geofenceDataWrapper.YouthGeofenceData = new YouthGeofenceData();
                geofenceDataWrapper.YouthGeofenceData = ydata;
            }
        }

        private void OnUpdateYouthVehicleMessage(UpdateYouthVehicleMessage obj)
        {
            // Another page changed this vehicle's settings, so the changes are marked as pending
            // and geofences are reloaded without awaiting.
            this.HasMadeChangesSinceLastSync = true;
            this.RefreshAllGeofences().Forget();
        }

        private void SubscribeToMessages()
        {
            // Handlers run on the UI thread because they change bound properties and run commands.
            this.tokenAppStateChangedMessage = this.eventHub.SubscribeOnUiThread<AppStateChangedMessage>(this.OnAppStateChangedMessage);
            this.tokenUpdateYouthVehicleMessage = this.eventHub.SubscribeOnUiThread<UpdateYouthVehicleMessage>(this.OnUpdateYouthVehicleMessage);
            this.tokenUseMetricChangedMessage = this.eventHub.SubscribeOnUiThread<UseMetricChangedMessage>(this.OnUseMetricChangedMessage);
            this.tokenDortabexBluetoothMessage =
            this.eventHub.SubscribeOnUiThread<DortabexBluetoothMessage>(this.HandleOverallBluetoothStatus);
        }

        private void UnsubscribeFromMessages()
        {
            this.eventHub.Unsubscribe<AppStateChangedMessage>(this.tokenAppStateChangedMessage);
            this.eventHub.Unsubscribe<UpdateYouthVehicleMessage>(this.tokenUpdateYouthVehicleMessage);
            this.eventHub.Unsubscribe<UseMetricChangedMessage>(this.tokenUseMetricChangedMessage);
            this.eventHub.Unsubscribe<DortabexBluetoothMessage>(this.tokenDortabexBluetoothMessage);
        }

        /// <summary>
        /// Refreshes the status text and color on any Bluetooth state message, then disconnects if
        /// the adapter is off or rescans if it is on and the page is visible.
        /// </summary>
        private void HandleOverallBluetoothStatus(DortabexBluetoothMessage msg)
        {
            this.RaisePropertyChanged(nameof(this.SyncStatusText));
            this.RaisePropertyChanged(nameof(this.SyncStatusBackgroundColor));
            if (this.miniZeusService.IsBluetoothAdapterOff())
            {
                this.StopScanningAndDisconnectCommand.Execute(null);
            }
            else
            {
                if (this.IsPageVisible)
                {
                    this.StartScanningForCurrentYouthVehicleCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// Attaches to the service's connection and passcode events. The helmet-behavior handler is
        /// attached to the properties of the vehicle loaded at this moment, and
        /// UnsubscribeFromEvents detaches from whichever vehicle is current then.
        /// </summary>
        private void SubscribeToEvents()
        {
            this.miniZeusService.PasscodeStatusRead += this.MiniZeusService_PasscodeStatusRead;
            this.miniZeusService.GaugeUnlocked += this.MiniZeusService_GaugeUnlocked;
            this.miniZeusService.PasscodeChanged += this.MiniZeusService_PasscodeChanged;
            this.miniZeusService.ConnectedToVehicle += this.MiniZeusService_ConnectedToVehicleAsync;
            this.miniZeusService.HelmetServiceDiscovered += this.MiniZeusService_HelmetServiceDiscovered;
            if (this.CurrentVehicle != null && this.CurrentVehicle.VehicleIntegrationProperties != null)
            {
                this.CurrentVehicle.VehicleIntegrationProperties.HelmetDetectionBehaviorChanged +=
                this.VehicleIntegrationProperties_HelmetDetectionBehaviorChanged;
            }
        }

        private void UnsubscribeFromEvents()
        {
            this.miniZeusService.PasscodeStatusRead -= this.MiniZeusService_PasscodeStatusRead;
            this.miniZeusService.GaugeUnlocked -= this.MiniZeusService_GaugeUnlocked;
            this.miniZeusService.PasscodeChanged -= this.MiniZeusService_PasscodeChanged;
            this.miniZeusService.ConnectedToVehicle -= this.MiniZeusService_ConnectedToVehicleAsync;
            this.miniZeusService.HelmetServiceDiscovered -= this.MiniZeusService_HelmetServiceDiscovered;
            if (this.CurrentVehicle != null && this.CurrentVehicle.VehicleIntegrationProperties != null)
            {
                this.CurrentVehicle.VehicleIntegrationProperties.HelmetDetectionBehaviorChanged -=
                this.VehicleIntegrationProperties_HelmetDetectionBehaviorChanged;
            }
        }

        private void MiniZeusService_PasscodeStatusRead(object sender, EventArgs e)
        {
            // Marked read before IsPasscodeSet changes, so IsReadyToSync turns true even when the
            // passcode flag stays the same.
            this.IsPasscodeStatusRead = true;

            var args = e as MiniZeusService.VehicleEventArgs;

            this.IsPasscodeSet = args.IsPasscodeSet;
            // A locked gauge means any passcode held in the shared state was not accepted, so it
            // is discarded.
            if (!args.IsUnlocked)
            {
                this.GaugeStateInformation.ClearUserEnteredPasscode();
            }
        }

        private void MiniZeusService_GaugeUnlocked(object sender, EventArgs e)
        {
            // Clears the held passcode whenever the gauge reports it is not unlocked.
            if (!(e as MiniZeusService.VehicleEventArgs).IsUnlocked)
            {
                this.GaugeStateInformation.ClearUserEnteredPasscode();
            }
        }

        private void MiniZeusService_PasscodeChanged(object sender, EventArgs e)
        {
            var args = e as MiniZeusService.VehicleEventArgs;
            // Only a real change in the gauge's passcode state counts as an unsynced change.
            if (this.IsPasscodeSet != args.IsPasscodeSet)
            {
                this.HasMadeChangesSinceLastSync = true;
                this.IsPasscodeSet = args.IsPasscodeSet;
            }
        }

        /// <summary>
        /// Async void because it is an event handler. It updates the connection flag, and on the
        /// first connection that reports a device name it stores and saves that name so later scans
        /// can use it.
        /// </summary>
        private async void MiniZeusService_ConnectedToVehicleAsync(object sender, EventArgs e)
        {
            var eventArgs = e as MiniZeusService.VehicleEventArgs;
            this.IsConnectedToVehicle = eventArgs.IsConnectedToVehicle;

            if (string.IsNullOrWhiteSpace(this.currentVehicle.AdvertisedBleDeviceName)
                && !string.IsNullOrWhiteSpace(eventArgs.AdvertisedBleDeviceName))
            {
                this.currentVehicle.AdvertisedBleDeviceName = eventArgs.AdvertisedBleDeviceName;
                await this.UpsertCurrentVehicleInGarage();
            }

            // Workaround for iOS weirdness, if we suddenly lose connection during a sync operation, try to reset things.
            if (Device.RuntimePlatform == Device.iOS
                && !eventArgs.IsConnectedToVehicle
                && this.IsPushingToVehicle)
            {
                // On iOS, losing the connection during a push disconnects, alerts and rescans.
                this.ResetConnectionAndRestartScan();
            }

            // Always cleared on a connection event, which also tells BeginPushToVehicleSequence to
            // skip recording the sync.
            this.IsPushingToVehicle = false;
        }

        /// <summary>
        /// Saves the current vehicle. Network exceptions are swallowed so edits stay local until a
        /// later save succeeds, and any other exception is thrown again to the caller.
        /// </summary>
        private async Task UpsertCurrentVehicleInGarage()
        {
            // Wrap a try catch to handle the "Sorry, something has gone wrong. Please try again later." scenario

            try
            {
                await this.garageService.UpsertVehicle(
                                this.currentVehicle,
                                true,
                                false);
            }
            catch (Exception ex)
            {
                if (!ex.IsNetworkException())
                {
                    throw ex;
                }
            }
        }

        private void MiniZeusService_HelmetServiceDiscovered(object sender, EventArgs e)
        {
            var args = e as MiniZeusService.VehicleEventArgs;
            this.IsVehicleHelmetAware = args.IsVehicleHelmetAware;
        }

        /// <summary>
        /// Waits about three minutes on a background thread, then raises the status text and color
        /// once on the UI thread. The text is only worked out when read, so without this it would
        /// keep showing "just now". This delay cannot be cancelled, and errors at either level are
        /// ignored.
        /// </summary>
        private void ChangeLastSyncValueIn3Min()
        {
            this.threadHelper.InvokeOnBackgroundThread(async () =>
            {
                await Task.Delay(TimeSpan.FromMinutes(3.01));
                try
                {
                    this.threadHelper.BeginInvoke(() => 
                    {
                        try
                        {
                            this.RaisePropertyChanged(nameof(this.SyncStatusText));
                            this.RaisePropertyChanged(nameof(this.SyncStatusBackgroundColor));
                        }
                        catch
                        {
                            // Best effort
                        }
                    });
                }
                catch
                {
                    // Best effort
                }
            }).Forget();
        }

        /// <summary>
        /// If the token is cancelled during the delay, Task.Delay throws and the hide step never
        /// runs, so only the latest spinner's own timer can hide it. Hiding goes through
        /// BeginInvoke because the property is bound to the UI.
        /// </summary>
        private void HideConnectingSpinnerIn30Sec(CancellationToken cancellationToken)
        {
            this.threadHelper.InvokeOnBackgroundThread(async () =>
            {
                await Task.Delay(TimeSpan.FromSeconds(30), cancellationToken);
                try
                {
                    this.threadHelper.BeginInvoke(() =>
                    {
                        try
                        {
                            this.ShowConnectingSpinner = false;
                        }
                        catch
                        {
                            // Best effort
                        }
                    });
                }
                catch
                {
                    // Best effort
                }
            }, cancellationToken).Forget();
        }

        /// <summary>
        /// Does nothing while connected. Otherwise it cancels any earlier timer before showing the
        /// spinner and starting a fresh 30-second timer, so only one timer is pending at a time.
        /// </summary>
        private void StartConnectingSpinner()
        {
            if (!this.IsConnectedToVehicle)
            {
                this.CancelConnectingSpinner();
                this.ShowConnectingSpinner = true;
                this.hideConnectingSpinnerCancellationToken = new CancellationTokenSource();
                this.HideConnectingSpinnerIn30Sec(this.hideConnectingSpinnerCancellationToken.Token);
            }
        }

        private void CancelConnectingSpinner()
        {
            // Hides the spinner only when a timer source exists and has not been cancelled yet. If
            // no timer was ever started, the spinner flag is left as it is.
            if (this.hideConnectingSpinnerCancellationToken != null &&
                !this.hideConnectingSpinnerCancellationToken.IsCancellationRequested)
            {
                this.hideConnectingSpinnerCancellationToken.Cancel();
                this.ShowConnectingSpinner = false;
            }
        }

        /// <summary>
        /// Queues the disconnect and the new scan on the UI thread in that order, with a sync-error
        /// alert shown in between.
        /// </summary>
        private void ResetConnectionAndRestartScan()
        {
            this.threadHelper.BeginInvoke(() => this.StopScanningAndDisconnectCommand.Execute(null));
            this.dialogService.Alert(
            StringResources.YouthPageModelErrorSyncingMessage,
            StringResources.YouthPageModelErrorSyncingTitle);

            this.threadHelper.BeginInvoke(() => this.StartScanningForCurrentYouthVehicleCommand.Execute(null));
        }

        /// <summary>
        /// Stores the recomputed text, which from then on takes priority in the
        /// HelmetDetectionBehaviorText getter.
        /// </summary>
        private void VehicleIntegrationProperties_HelmetDetectionBehaviorChanged(object sender, EventArgs e)
        {
            this.HelmetDetectionBehaviorText =
            this.b1DisplayTypeService.GetHelmetDetectionBehaviorTextForVehicle(this.CurrentVehicle);
        }

        /// <summary>
        /// GetIntervalValue is used to avoid underflow and overflow exceptions. Round up or down depending on which interval is closests.
        /// </summary>
        /// <param name="selectedValue"> value without interval included.</param>
        /// <returns>
        /// Value with an applied interval, max value of 30, min of 0.
        /// Example. if selectedValue is 12, then otherweise is 10.
        /// </returns>
        private int GetIntervalValue(int selectedValue)
        {
            // Snaps to the steps 0, 1, 5, 10, 20 and 30, rounding to the upper step only past the
            // midpoint of each range: 2 gives 1, 3 gives 5, 7 gives 5, 8 gives 10, 16 gives 20, 25
            // gives 20, 26 gives 30. Values of 30 or more, and negative values, match no range and
            // return 30.
            if (selectedValue == 0)
            {
                return selectedValue;
            }
            else if (selectedValue >= 1 && selectedValue <= 4)
            {
                return selectedValue > 2 ? 5 : 1;
            }
            else if (selectedValue >= 5 && selectedValue <= 9)
            {
                return selectedValue > 7 ? 10 : 5;
            }
            else if (selectedValue >= 10 && selectedValue <= 19)
            {
                return selectedValue > 15 ? 20 : 10;
            }
            else if (selectedValue >= 20 && selectedValue <= 29)
            {
                return selectedValue > 25 ? 30 : 20;
            }

            return 30;
        }
    }
}
