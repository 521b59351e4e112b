/*
 * Shared core of the vehicle display services, driving a fixed ordered set of display adapters and
 * model synchronizers. It watches adapter property changes, authentication messages, vehicle sync
 * results and foreground changes. Each of these feeds IviPrerequisiteChanged, which prompts to add
 * newly seen VINs to the garage and, after a successful vehicle sync, pulls content from the
 * vehicle to the phone. Most lookups take the first connected adapter implementing the needed
 * interface, so adapter order decides which display is used. It exposes connection and
 * authentication state with change notifications, and offers name checks, pushes to the vehicle
 * and gauge reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Ivi;
using DalleVik.Portable.Ivi.Polaris;
using DalleVik.Portable.Models;
using Splat;
using StringBuilder = System.Text.StringBuilder;

namespace DalleVik.Portable.Services
{
    public abstract class VehicleDisplayService : IEnableLogger, IVehicleDisplayService, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised with the current CanSyncToVehicle value each time a CanSyncToVehicle property
        /// change is announced.
        /// </summary>
        public event EventHandler<bool> OnCanSyncToVehicleChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Ordered; FirstOrDefault picks below make earlier adapters win.
        /// </summary>
        protected readonly IEnumerable<IIviAdapter> iviAdapters;

        private readonly IAddNewVehicleWizard newVehicleWizard;
        private readonly IAuthenticationService authenticationService;
        private readonly IBackgroundService backgroundService;
        private readonly ILocalyticsBluetoothLogService vehicleDisplayServiceHelper;
        private readonly IEnumerable<IIviSynchronizer> iviSynchronizers;

        private bool isSyncing;
        /// <summary>
        /// True only after a Vehicle sync succeeded while authenticated, and cleared on logout. It
        /// gates the automatic content pull in IviPrerequisiteChanged.
        /// </summary>
        private bool hasSyncedWithServices;

        /// <summary>
        /// Computed on each read. Polaris adapters are excluded by exact type, so with only a
        /// Polaris connected and the user logged in this is false.
        /// </summary>
        public bool CanSyncToVehicle => iviAdapters.Any(ivi => ivi.GetType() != typeof(PolarisIviAdapter) && ivi.IsConnected) && IsAuthenticated;
        
        // Recalculate as necessary by checking iviAdapters
        private bool isConnected;
        /// <summary>
        /// The setter ignores unchanged values. The CanSyncToVehicle notification therefore fires
        /// only when the aggregate flips between no adapter connected and at least one connected.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return isConnected;
            }
            private set
            {
                if (isConnected == value) return;
                isConnected = value;
                OnPropertyChanged(nameof(CanSyncToVehicle));
                OnPropertyChanged(nameof(IsConnected));
            }
        }

        // Recalculate as necessary by checking authentication service
        private bool isAuthenticated;
        public bool IsAuthenticated
        {
            get
            {
                return isAuthenticated;
            }
            private set
            {
                if (isAuthenticated == value) return;
                isAuthenticated = value;
                OnPropertyChanged(nameof(CanSyncToVehicle));
                OnPropertyChanged(nameof(IsAuthenticated));
            }
        }
        
        public const string VehicleDisplayTypeEN = "EN";
        public const string VehicleDisplayTypePII = "PII-7";

        /// <summary>
        /// Empty string when no adapter reports a non-empty VIN, so callers and logs never see
        /// null.
        /// </summary>
        public string DisplayVin
        {
            get
            {
                return ConnectedVins().FirstOrDefault() ?? String.Empty;
            }
        }

        /// <summary>
        /// Initial IsAuthenticated and IsConnected values are set before the PropertyChanged
        /// handler is attached at the end, so construction raises no OnCanSyncToVehicleChanged.
        /// </summary>
        public VehicleDisplayService(
            IEnumerable<IIviAdapter> ivis,
            IEnumerable<IIviSynchronizer> iviSynchronizers,
            IEventHub eventHub,
            IAuthenticationService authenticationService,
            IBackgroundService backgroundService,
            ILocalyticsBluetoothLogService vehicleDisplayServiceHelper,
            IAddNewVehicleWizard newVehicleWizard)
        {
            this.authenticationService = authenticationService;
            this.backgroundService = backgroundService;
            this.newVehicleWizard = newVehicleWizard;
            this.vehicleDisplayServiceHelper = vehicleDisplayServiceHelper;

            iviAdapters = ivis;
            this.iviSynchronizers = iviSynchronizers;
            
            IsAuthenticated = authenticationService.IsUserAuthenticated;
            foreach (var ivi in iviAdapters)
            {
                SubscribeToIviAdapter(ivi);
            }

            // Logout clears hasSyncedWithServices, so after logging in again no content is pulled
            // until a Vehicle sync succeeds once more.
            eventHub.Subscribe<AuthenticationStateChangedMessage>(async (msg) =>
            {
                IsAuthenticated = msg.NewAuthenticationState == AuthenticationState.Authenticated;
                if (msg.NewAuthenticationState == AuthenticationState.Authenticated)
                {
                    await IviPrerequisiteChanged();
                }
                else
                {
                    hasSyncedWithServices = false;
                }
            });
            eventHub.Subscribe<IndividualSyncStatusMessage>(async (msg) =>
            {
                if (msg.Model == typeof(Vehicle) &&
                    msg.MessageType == SyncStatusMessageType.Succeeded)
                {
                    // Copies IsAuthenticated rather than true, so a success that arrives after
                    // logout does not enable syncing.
                    hasSyncedWithServices = IsAuthenticated;
                    await IviPrerequisiteChanged();
                }
            });
            // Returning to the foreground reruns the checks, which is how a garage prompt deferred
            // in the background gets shown.
            this.backgroundService.ForegroundChanged += async (sender, foreground) =>
            {
                if (foreground)
                {
                    await IviPrerequisiteChanged();
                }
            };
            PropertyChanged += VehicleDisplayService_PropertyChanged;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void VehicleDisplayService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CanSyncToVehicle))
            {
                OnCanSyncToVehicleChanged?.Invoke(this, CanSyncToVehicle);
            }
        }

        /// <summary>
        /// isSyncing drops overlapping calls instead of queuing them. Types are pulled in a fixed
        /// order: waypoints, V2 planned rides, then recordings. A type is skipped when the adapter
        /// is not a source for it, and any exception aborts the remaining types and the analytics
        /// event.
        /// </summary>
        public async Task SyncAllNewContentToPhone()
        {
            if (IsAuthenticated && !isSyncing)
            {
                isSyncing = true;
                // Read in all the waypoints, plans and recordings from the first connected IVI.
                var iviHandler = iviAdapters.FirstOrDefault(ivi => ivi.IsConnected);
                if (iviHandler != null)
                {
                    try
                    {
                        await SyncAllItemsToPhoneOfType<Waypoint>(iviHandler);
                        await SyncAllItemsToPhoneOfType<Models.V2.PlannedRide>(iviHandler);
                        await SyncAllItemsToPhoneOfType<RideRecording>(iviHandler);
                        Dictionary<string, string> attributes = new Dictionary<string, string>();
                        // May be an empty string when no adapter reports a VIN.
                        var vin = DisplayVin;
                        attributes.Add("VIN", vin);
                        App.Localytics.TagEvent(AnalyticsEventTags.IVI.DataSynced, attributes);
                    }
                    catch (Exception e)
                    {
                        await LogBluetoothEvent(iviHandler.LogTag,
                            "SyncNewPlannedRidesAndWaypointsToPhone FAILED: " + e.Message);
                    }
                }
                isSyncing = false;
            }
        }
        
        /// <summary>
        /// Every adapter is tried in order; one adapter failing is logged and does not stop the
        /// others.
        /// </summary>
        public async Task SeekForDeviceAndConnect()
        {
            foreach (var iviHandler in iviAdapters)
            {
                try
                {
                    await iviHandler.SeekForDeviceAndConnect();
                }
                catch (Exception e)
                {
                    await LogBluetoothEvent(iviHandler.LogTag, "Error connecting with " + iviHandler.GetType().Name  + ": " + e);
                }
            }
        }

        /// <summary>
        /// Tested in order; any other model type is reported as not duplicate.
        /// </summary>
        public async Task<bool> DetermineIfDuplicateName(ModelBase nameObject)
        {
            if (nameObject as RideRecording is RideRecording rideRecording)
            {
                return await DetermineIfDuplicateName<RideRecording>(rideRecording.Name);
            }
            if (nameObject as Models.V2.PlannedRide is Models.V2.PlannedRide plannedRide)
            {
                return await DetermineIfDuplicateName<Models.V2.PlannedRide>(plannedRide.Name);
            }
            if (nameObject as Waypoint is Waypoint waypoint)
            {
                return await DetermineIfDuplicateName<Waypoint>(waypoint.Name);
            }

            return false;
        }
        
        public async Task<bool> DetermineIfDuplicateName<T>(string name) where T : IIviSynchronizable
        {
            var takenNames = await GetTakenNames<T>();

            // Plain string equality, so "Ride" and "ride" do not clash.
            return takenNames.Any(n => n == name);
        }

        public async Task<string> CreateNonDuplicateDisplayName<T>(string requestedName) where T : IIviSynchronizable
        {
            var takenNames = await GetTakenNames<T>();
            var nameChecker = new NameResolver(takenNames);

            return nameChecker.CreateNonDuplicateDisplayName(requestedName);
        }

        /// <summary>
        /// Only the first connected adapter that can accept T is asked. With none connected, the
        /// result is an empty array, so every name counts as free.
        /// </summary>
        public async Task<IEnumerable<string>> GetTakenNames<T>() where T : IIviSynchronizable
        {
            var validForRequest = iviAdapters.OfType<IUpSyncSource<T>>();
            foreach (var iviHandler in validForRequest)
            {
                if (iviHandler.IsConnected)
                {
                    var names = await iviHandler.GetTakenNames();
                    foreach(var n in names)
                        this.Log().Info("GetTakenNames<" + typeof(T).Name + "> on " + iviHandler.LogTag + ": " + n);
                    return names;
                }
            }

            return new string[] {};
        }
        
        /// <summary>
        /// The adapter and the synchronizer are chosen independently. If either is missing, or the
        /// copy throws, the result is false. The synchronizer drives the copy and hands each pair
        /// to the adapter's StoreModel.
        /// </summary>
        public async Task<bool> PushItemToVehicle<T>(T item, string nameOnIvi) where T : IIviSynchronizable
        {
            var targetIvi = iviAdapters.OfType<IUpSyncSource<T>>().FirstOrDefault(ivi => ivi.IsConnected);
            var syncHandler = iviSynchronizers.OfType<IIviSynchronizer<T>>().FirstOrDefault();

            if (targetIvi != null && syncHandler != null)
            {
                try
                {
                    return await syncHandler.CopyItemToIvi(item, nameOnIvi, async (iviCopy, phoneCopy) => await targetIvi.StoreModel(iviCopy, phoneCopy));
                }
                catch (Exception e)
                {
                    await LogBluetoothEvent(targetIvi.LogTag, $"Push{typeof(T).Name}ToVehicle FAILED: " + e.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// Filters to adapters that are connected, report this exact VIN and provide gauge data.
        /// Null means no match or a failed read, since every exception is swallowed.
        /// </summary>
        public async Task<VehicleData> GetVehicleData(string vin)
        {
            var targetIvi = iviAdapters
                .Where(ivi => ivi.IsConnected)
                .OfType<IIviWithVin>()
                .Where(ivi => ivi.DisplayVin == vin)
                .OfType<IIviWithGaugeData>()
                .FirstOrDefault();
            if (targetIvi == null) return null;
            try
            {
                return await targetIvi.GetVehicleData();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Lazy and not filtered by IsConnected; an adapter counts whenever it reports a non-empty
        /// VIN.
        /// </summary>
        protected IEnumerable<string> ConnectedVins()
        {
            return iviAdapters.OfType<IIviWithVin>().Select(x => x.DisplayVin).Where(vin => !string.IsNullOrEmpty(vin));
        }

        public async Task PromptToAddVehicleToGarage()
        {
            var connectedVins = ConnectedVins()?.ToList();
            await CheckForNewVinToAdd(connectedVins);
        }

        /// <summary>
        /// Connected adapters are tried in order. A throwing one is logged and the next is tried,
        /// and an empty list results when none succeeds.
        /// </summary>
        protected async Task<List<T>> GetItemsFromVehicle<T>(bool summaryDataOnly = false) where T : IIviSynchronizable
        {
            var validForRequest = iviAdapters.OfType<IDownSyncSource<T>>();
            foreach (var iviHandler in validForRequest)
            {
                try
                {
                    if (iviHandler.IsConnected)
                    {
                        return await iviHandler.GetModels(summaryDataOnly);                        
                    }
                }
                catch (Exception e)
                {
                    await LogBluetoothEvent(iviHandler.LogTag,$"Get{typeof(T).Name}sFromVehicle FAILED: " + e.Message);
                }
            }

            return new List<T>();
        }

        /// <summary>
        /// A DisplayVin change counts as a connection only when the adapter is connected and its
        /// VIN is non-empty; anything else is handled as a disconnect. The trailing
        /// UpdateIsConnected seeds the aggregate for an adapter that is already connected.
        /// </summary>
        protected void SubscribeToIviAdapter(IIviAdapter iviAdapter)
        {
            iviAdapter.PropertyChanged += async (s, e) =>
            {
                if (e.PropertyName == nameof(IIviAdapter.DisplayVin))
                {
                    if ((s as IIviAdapter)?.IsConnected == true && !string.IsNullOrEmpty((s as IIviWithVin)?.DisplayVin))
                    {
                        await OnVinConnected();
                    }
                    else
                    {
                        await OnVinDisconnected();
                    }
                }

                if (e.PropertyName == nameof(IIviAdapter.IsConnected))
                {
                    UpdateIsConnected();
                }
            };
            UpdateIsConnected();
        }
        
        private async Task SyncAllItemsToPhoneOfType<T>(IIviAdapter iviAdapter) where T : IIviSynchronizable
        {
            var downSource = iviAdapter as IDownSyncSource<T>;
            var downSync = iviSynchronizers.OfType<IIviSynchronizer<T>>().FirstOrDefault();
            
            // Silently does nothing when this adapter cannot supply T or no synchronizer handles
            // T.
            if (downSource == null || downSync == null) return;
            
            var iviItems = await downSource.GetModels();
            // Logs -1 when the adapter returned null instead of a list.
            await LogBluetoothEvent(iviAdapter.LogTag, $"SyncAllNewContentToPhone found {iviItems?.Count() ?? -1} {typeof(T).Name}s.");
            // The adapter supplies each item's key, so the synchronizer can match vehicle items to
            // phone copies.
            await downSync.CopyItemsToPhone(iviItems, (item) => downSource.GetItemKey(item));
        }
        
        private async Task LogBluetoothEvent(string tag, string message)
        {
            await vehicleDisplayServiceHelper.LogBluetoothEvent(message, DisplayVin, tag);
        }

        private void UpdateIsConnected()
        {
            // True if any adapter is connected, including Polaris, unlike CanSyncToVehicle.
            IsConnected = iviAdapters.Any(ivi => ivi.IsConnected);
        }

        private async Task OnVinConnected()
        {
            await IviPrerequisiteChanged();
        }

        /// <summary>
        /// Only the wizard reacts to a disconnect, so an open add-vehicle prompt can close.
        /// </summary>
        private Task OnVinDisconnected()
        {
            // In case they are disconnected before you accept/reject
            // We need to close the existing dialog
            newVehicleWizard.HasDisconnected();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called from event handlers that nothing awaits, so every exception is logged here
        /// instead of escaping. It first prompts for connected VINs, then pulls content only after
        /// a successful vehicle sync.
        /// </summary>
        private async Task IviPrerequisiteChanged()
        {
            try
            {
                List<string> connectedVins = ConnectedVins()?.ToList();

                StringBuilder logBuilder = new StringBuilder();
                var vinsJoined = connectedVins != null && connectedVins.Any() ? String.Join(",", connectedVins) : "none";
                logBuilder.Append("IviPrerequisiteChanged():");
                logBuilder.Append($" LoggedIn='{authenticationService?.IsUserAuthenticated}'");
                logBuilder.Append($" Foreground='{backgroundService?.Foreground}'");
                logBuilder.Append($" Synced='{hasSyncedWithServices}'");
                logBuilder.Append(" ConnectedVins='"+vinsJoined+"'");
                this.Log().Info(logBuilder);

                if (connectedVins != null && connectedVins.Any())
                {
                    await CheckForNewVinToAdd(connectedVins);
                }

                if (hasSyncedWithServices)
                {
                    await SyncAllNewContentToPhone();
                }
            }
            catch (Exception e)
            {
                this.Log().Error(e);
            }
        }

        private async Task CheckForNewVinToAdd(IEnumerable<string> connectedVins)
        {
            // Only 'ask to add vehicle to garage' if the app is in foreground
            // This change is to address this case: (1) app initially launched,  (2) user has multiple bikes and brings BT home in range, app connects and pops up
            // with a 'New vehicle found' dialog/question. User then shuts off bike, putting app into background. Then user turns bike on and inadvertently pops up
            // another 'New vehicle found' dialog.
            // By only prompting when the app comes into foreground, we avoid this dual-prompt situation. With this change, we prompt only once when
            // app is already in foreground and gets BT connection, or when app comes into foreground and we already have BT connection.
            if (connectedVins?.Any() == true)
            {
                // Both checks read live state rather than the cached IsAuthenticated. VINs are
                // offered one at a time, each awaited before the next.
                if (backgroundService.Foreground && authenticationService.IsUserAuthenticated)
                {
                    foreach (var vin in connectedVins)
                    {
                        await newVehicleWizard.AskToAddVehicleIfNotExistsInGarage(vin);
                    }
                }
            }
        }
    }
}
