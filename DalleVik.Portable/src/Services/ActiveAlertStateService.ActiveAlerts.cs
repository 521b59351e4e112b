/*
 * Keeps the app's active vehicle alerts in step with user actions, backend polling and incoming
 * notifications. It changes location and bump alert settings, dismisses alerts and runs their tap
 * actions, and fetches alerts for connected vehicles into ActiveAlerts, sorted by ascending
 * Priority and then newest CreationDate. It also picks the alert to show per vehicle, chooses the
 * location-alert icon, builds dismissal popup parameters and applies vehicle summary data. Most
 * alert-collection work holds connectedVehiclesMutex, while setting changes hold
 * settingsChangeMutex instead. Collection changes run on the main thread and then
 * DisplayNextActiveAlert chooses what to show, with dismissals recorded in dismissedAlerts or in
 * preferences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Managers;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSummary;
using DalleVik.RemoteOperations.Models.TcuPlatform;
using RoleService.Contracts;
using Splat;

namespace DalleVik.Portable.Services
{
    public partial class ActiveAlertStateService : BindableBase, IActiveAlertStateService, IConnectedVehicleSummaryDataHandler, IEnableLogger
    {
        // --------------------------------------------------------------------------
        // IActiveAlertStateService Implementation
        // --------------------------------------------------------------------------

        public async Task UpdateLocationAlertSettings(Vehicle vehicle, bool shouldSendLocationAlerts, bool shouldSendBumpAlerts)
        {
            // Tracks whether WaitAsync actually granted the lock, so the finally block releases
            // only a lock this call holds.
            var isLocked = false;
            try
            {
                // Setting changes use their own mutex rather than connectedVehiclesMutex, so a
                // settings send does not block alert fetching, and two toggles cannot interleave
                // their writes to the same settings object.
                isLocked = await settingsChangeMutex.WaitAsync();

                // Update the vehicle settings and send the change to the TCU.
                var connectedVehicleSecuritySettings = ((ISecurityAwareConnectedData)vehicle.ConnectedDataProperties).SecuritySettings;
                // The state is stored as the enum member's name string ("On" or "Off"), not as the
                // enum value.
                connectedVehicleSecuritySettings.LocationAlertState = shouldSendLocationAlerts ? VehicleSecurityStateValue.On.ToString() : VehicleSecurityStateValue.Off.ToString();
                connectedVehicleSecuritySettings.BumpAlert = shouldSendBumpAlerts;
                // Marks the settings Pending before the send, so other code that checks for a
                // pending status sees the change as in flight.
                connectedVehicleSecuritySettings.Status = VehicleSecurityStatusValue.Pending.ToString();

                // There is no catch here, so a failed send propagates to the caller after the
                // finally block has released the lock.
                await SendUpdatedLocationAlertSettings(vehicle, connectedVehicleSecuritySettings);
            }
            finally
            {
                if (isLocked)
                {
                    settingsChangeMutex.Release();
                }

                // Raised in finally so the toggle's enabled state is re-read whether the send
                // succeeded or threw.
                RaisePropertyChanged(nameof(IsAlertToggleEnabled));
            }
        }

        /// <summary>
        /// When deleteActiveAlert is true, shows the next alert and then removes this one. When it
        /// is false, the four setting or location types are only hidden or marked dismissed, and
        /// other types still advance to the next alert.
        /// </summary>
        public async Task DismissActiveAlert(ConnectedVehicleActiveAlert activeAlert, bool deleteActiveAlert = true)
        {
            var isLocked = false;
            try
            {
                if (EnumExtensions.IsEqualTo(activeAlert.NotificationType, NotificationTypeEnum.IgnitionSecurityUpdated))
                {
                    // The analytics event is tagged before the lock is requested, so it is
                    // recorded even if acquiring the mutex deadlocks.
                    App.Localytics.TagEvent(AnalyticsEventTags.IgnitionSecurity.IgnitionSecurityBannerDismissed);
                }

                // A SafeMutexDeadlockException from this wait is caught below and only written to
                // the console. Any other exception propagates.
                isLocked = await connectedVehiclesMutex.WaitAsync();

                // Except for events associated with setting changes, dismiss / ignore the alert for the rest of the current application instance.
                if (EnumExtensions.IsEqualTo(activeAlert.NotificationType, NotificationTypeEnum.BumpAlert) ||
                    EnumExtensions.IsEqualTo(activeAlert.NotificationType, NotificationTypeEnum.GeofenceBreach) ||
                    EnumExtensions.IsEqualTo(activeAlert.NotificationType, NotificationTypeEnum.SecuritySettingChangePending) ||
                    EnumExtensions.IsEqualTo(activeAlert.NotificationType, NotificationTypeEnum.IgnitionSecurityUpdated))
                {
                    // For these four types a non-deleting dismissal clears the banner text and
                    // records the dismissal without showing another alert. The return inside try
                    // still runs the finally block, so the mutex is released.
                    if (deleteActiveAlert == false)
                    {
                        ActiveAlertNotificationText = String.Empty;

                        if (EnumExtensions.IsEqualTo(activeAlert.NotificationType, NotificationTypeEnum.SecuritySettingChangePending))
                        {
                            // A pending setting-change dismissal is persisted in preferences keyed
                            // by VIN, with the type name as the value, so it outlives the
                            // in-memory dismissedAlerts list used for the other three types.
                            xamarinEssentialsService.PreferencesSet(activeAlert.Vin, NotificationTypeEnum.SecuritySettingChangePending.ToString());
                        }
                        else
                        {
                            dismissedAlerts.Add(activeAlert);
                        }
                        return;
                    }
                }

                // Display the next applicable alert whether the active alert is deleted or not.
                DisplayNextActiveAlert(activeAlert, true, deleteActiveAlert);

                // The next alert is chosen before this one is removed, so DisplayNextActiveAlert
                // still sees the alert being replaced.
                if (deleteActiveAlert == true)
                {
                    // If the alert notification is deleted, destroy the alert object.
                    TryRemoveDismissedAlert(activeAlert);
                }
            }
            catch (SafeMutexDeadlockException ex)
            {
                // Deadlocks are swallowed here, so the caller cannot tell that the dismissal did
                // not happen.
                Console.WriteLine($"[SafeMutex]: Deadlock encountered attempting to dismiss the active alert ('{activeAlert.Vin}.{activeAlert.NotificationType}').  {ex}");
            }
            finally
            {
                if (isLocked)
                {
                    connectedVehiclesMutex.Release();
                }
            }
        }

        /// <summary>
        /// Runs the tap behaviour for an alert. Pending setting changes toggle location alerts, and
        /// ignition security updates open the ignition security view. Other types run the alert's
        /// own callback, or else locate the vehicle on the map and advance to the next alert.
        /// </summary>
        public async Task ExecuteActiveAlertAction(ConnectedVehicleActiveAlert activeAlert, bool dismissAlert = true)
        {
            var isLocked = false;
            try
            {
                // Unlike the other methods here, a deadlock exception is not caught, so it reaches
                // the caller after the finally block runs.
                isLocked = await connectedVehiclesMutex.WaitAsync();

                if (activeAlert != null)
                {
                    // The VIN match uses ==, which is ordinal and case-sensitive, and only
                    // vehicles with location alerts enabled are searched. An alert for any other
                    // vehicle takes the warning branches below.
                    var connectedVehicle = ConnectedVehiclesWithLocationAlertsEnabled.FirstOrDefault(a => a.Vin == activeAlert.Vin);

                    if (EnumExtensions.IsEqualTo(activeAlert.NotificationType, NotificationTypeEnum.SecuritySettingChangePending))
                    {
                        if (connectedVehicle != null)
                        {
                            // ToggleLocationAlerts runs while connectedVehiclesMutex is still
                            // held.
                            await ToggleLocationAlerts(connectedVehicle);
                        }
                        else
                        {
                            this.Log().Warn($"WARN: Connected Vehicle for '{activeAlert.NotificationType}' Alert could not be found by Vin '{activeAlert.Vin}'.  Alert could not be processed.");
                        }
                    }
                    else if (EnumExtensions.IsEqualTo(activeAlert.NotificationType, NotificationTypeEnum.IgnitionSecurityUpdated))
                    {
                        if (connectedVehicle != null)
                        {
                            App.Localytics.TagEvent(AnalyticsEventTags.IgnitionSecurity.IgnitionSecurityBannerTapped);

                            // Without connected data, the view is opened with the Empty status
                            // rather than being skipped.
                            var ignitionSecurityStatus = connectedVehicle.ConnectedVehicleData != null
                                ? connectedVehicle.ConnectedVehicleData.IgnitionSecurityStatus
                                : Models.ConnectedVehicle.VehicleSecurity.VehicleIgnitionSecurityStatus.Empty;

                            await ShowIgnitionSecurity(connectedVehicle, ignitionSecurityStatus);
                        }
                        else
                        {
                            this.Log().Warn($"WARN: Connected Vehicle for '{activeAlert.NotificationType}' Alert could not be found by Vin '{activeAlert.Vin}'.  Alert could not be processed.");
                        }
                    }
                    else
                    {
                        // An alert that carries its own tap callback skips both the map locate and
                        // DisplayNextActiveAlert, so the callback decides what is shown next.
                        if (activeAlert.OnAlertTappedExecution is object)
                        {
                            await activeAlert.OnAlertTappedExecution.Invoke();
                        }
                        else
                        {
                            if (connectedVehicle != null)
                            {
                                await mapController.LocateVehicles(connectedVehicle);
                            }
                            else
                            {
                                this.Log().Warn($"WARN: Connected Vehicle for '{activeAlert.NotificationType}' Alert could not be found by Vin '{activeAlert.Vin}'.  Alert could not be processed.");
                            }

                            // Advances to the next alert even when the vehicle lookup failed and
                            // only a warning was logged.
                            DisplayNextActiveAlert(activeAlert, dismissAlert);
                        }
                    }
                }
            }
            finally
            {
                if (isLocked)
                {
                    connectedVehiclesMutex.Release();
                }
            }
        }

        /// <summary>
        /// With a vehicle, only that VIN's alerts are refreshed. With null, every location-alert
        /// vehicle is refreshed. Either way ActiveAlerts is replaced by just the alerts gathered in
        /// this pass.
        /// </summary>
        public async Task GetActiveAlertsForConnectedVehicles(Vehicle vehicle = null)
        {
            // Returns before taking the mutex when the feature is off, leaving ActiveAlerts and
            // the displayed alert unchanged.
            var isLocationAlertsEnabled = featureService.IsLocationAlertsEnabled();

            // Only perform actions when the feature and application states qualify.
            if (!isLocationAlertsEnabled)
            {
                return;
            }

            var isLocked = false;
            var hasAlertsUpdate = false;
            try
            {
                isLocked = await connectedVehiclesMutex.WaitAsync();

                var allActiveAlerts = new List<ConnectedVehicleActiveAlert>();

                // When the user is not authenticated the list stays empty, so the main-thread step
                // below empties ActiveAlerts and clears any alert on screen.
                if (authStateService.CurrentState is AuthenticationState.Authenticated)
                {
                    // Iterate all connected vehicles owned by current user.
                    foreach (var connectedVehicle in ConnectedVehiclesWithLocationAlertsEnabled.Where(v => v != null && (vehicle == null || v.Vin == vehicle.Vin)))
                    {
                        // Get alerts for this connected vehicle.
                        var activeAlerts = await connectedVehicleActiveAlertService.UpdateAndGetAsync(connectedVehicle);
                        // Alerts from every matching vehicle are pooled and sorted together below,
                        // not per vehicle.
                        allActiveAlerts.AddRange(activeAlerts);

                        // If no settings were fetched from summary data while the vehicle was pending, check for updates.
                        if (connectedVehicle.ConnectedVehicleData != null && (connectedVehicle.ConnectedVehicleData.SecuritySettings is null || EnumExtensions.IsEqualTo(connectedVehicle.ConnectedVehicleData.SecuritySettings.Status, VehicleSecurityStatusValue.Pending)))
                        {
                            // Get fresh copy of security settings since the alert data had none.
                            connectedVehicle.ConnectedVehicleData.SecuritySettings = await GetSecuritySettingsForGarageMember(connectedVehicle);
                        }
                        // Eligibility is refreshed for each vehicle on every pass, and its result
                        // is not used in this method.
                        await connectedVehicleDeviceManagementService.GetVehicleEligibilityStatus(connectedVehicle);

                        // Display a toast when a security setting change is pending
                        ShowToastForPendingSecurityChange(connectedVehicle.ConnectedVehicleData?.SecuritySettings);
                    }
                }

                // The bound collection is changed only on the main thread, which the UI binding
                // requires.
                await threadHelper.InvokeOnMainThreadAsync(() =>
                {
                    // Example: alerts with Priority 2, and Priority 1 created at t=5 and t=9, are
                    // ordered as (1, t=9), (1, t=5), (2). A lower Priority comes first, and within
                    // a tie the newer alert comes first.
                    var orderedActiveAlerts = allActiveAlerts
                        .OrderBy(a => a.Priority)
                        .ThenByDescending(a => a.CreationDate);

                    // Items the comparer treats as equal are kept, and the returned flag records
                    // whether the collection changed, which decides if OnActiveAlertsUpdated
                    // fires.
                    hasAlertsUpdate = ActiveAlerts.ReplaceAndPreserveEqualItems(orderedActiveAlerts, activeAlertEqualityComparer);

                    if (!ActiveAlerts.Any())
                    {
                        // Both the general and the selected-vehicle notifications are cleared, so
                        // an alert no longer returned cannot reappear from a stale reference.
                        if (CurrentActiveAlert != null)
                        {
                            // Ensure the current alert is cleared to prevent bringing back dismissed alerts.
                            ClearActiveAlertNotification(CurrentActiveAlert);
                        }

                        if (SelectedVehicleActiveAlert != null)
                        {
                            ClearActiveAlertNotification(SelectedVehicleActiveAlert);
                        }
                    }
                    else
                    {
                        // Passing null lets DisplayNextActiveAlert choose from the whole refreshed
                        // list rather than relative to a dismissed alert.
                        DisplayNextActiveAlert(null);
                    }
                });
            }
            catch (SafeMutexDeadlockException ex)
            {
                Console.WriteLine($"[SafeMutex] Deadlock encountered getting active alerts for user's connected vehicles.  {ex}");
            }
            catch (Exception ex)
            {
                // Any other failure is logged and swallowed, so callers never see an error from
                // this refresh.
                this.Log().Warn($"WARN: Failed to get active alerts for user's connected vehicles. Message: {ex}");
            }
            finally
            {
                if (isLocked)
                {
                    // The update event is raised before the mutex is released, so handlers run
                    // while the lock is still held. It is raised only if this call took the lock
                    // and the collection actually changed.
                    if (hasAlertsUpdate)
                    {
                        OnActiveAlertsUpdated?.Invoke(this, ActiveAlerts);
                    }
                    connectedVehiclesMutex.Release();
                }
            }
        }

        /// <summary>
        /// Reads ActiveAlerts without taking a mutex. ToList iterates over a copy of the filtered,
        /// sorted alerts rather than the live collection.
        /// </summary>
        public ConnectedVehicleActiveAlert GetActiveAlertForVehicle(Vehicle vehicle)
        {
            ConnectedVehicleActiveAlert activeAlert = null;

            if (vehicle == null)
            {
                return null;
            }

            // Get first alert (by vin, ranked by priority and creation date) that has not been dismissed
            foreach (var alert in ActiveAlerts.OrderBy(a => a.Priority).ThenByDescending(a => a.CreationDate)
                .Where(a => a.Vin == vehicle.Vin).ToList())
            {
                // Example: if the VIN's alerts sort as A, B, C and A is dismissed, B is returned.
                // If all three are dismissed, the result is null.
                if (!HasAlertBeenDismissed(alert))
                {
                    activeAlert = alert;
                    break;
                }
            }

            return activeAlert;
        }

        /// <summary>
        /// Chooses the location-alert icon from the vehicle's security settings, its device
        /// connection state and the current alert. Any exception falls back to the off icon.
        /// </summary>
        public string GetAlertNotificationIcon(ConnectedVehicleActiveAlert activeAlert, Vehicle connectedVehicle)
        {
            // This default survives only when the device is connected, alerts are enabled, nothing
            // is pending, and activeAlert is non-null and not an ignition security update.
            var iconName = "LocationAlertActive.png";

            try
            {
                // Build list of all vehicles that are ignoring summary data
                var allVehiclesProcessingSecuritySettingChange = new List<string>(vehiclesProcessingSecuritySettingChange);
                // Vehicles whose change this service is tracking are merged with those the
                // settings service reports, so a VIN in either list suppresses the pending icon.
                allVehiclesProcessingSecuritySettingChange.AddRange(connectedVehicleSecuritySettingsService.GetVehiclesIgnoringSummaryData());

                var securitySettings = connectedVehicle?.ConnectedVehicleData?.SecuritySettings;
                // A missing vehicle, missing data or missing settings all count as disabled and
                // not pending, which leads to the off icon.
                var locationAlertsEnabled = securitySettings?.IsLocationAlertsEnabled ?? false;
                var hasPendingSettingChange = securitySettings?.HasPendingSettingChange ?? false;

                // The == true comparison treats a null disconnect flag as connected, so only an
                // explicit true selects the disconnected branch.
                if (!(bool)(connectedVehicle?.ConnectedVehicleData?.IsPluginDeviceDisconnected == true))
                {
                    // Only show settings-based icons.
                    if (locationAlertsEnabled && !hasPendingSettingChange)
                    {
                        // Show LocationAlertsOn if there is currently no active alert or if the active alert type is associated to an Ignition Security Status changed.
                        // Alerts associated to Ignition Security Status changes should not change the state of the Location Alerts icon. (#161746)
                        if (activeAlert == null || activeAlert.NotificationType == NotificationTypeEnum.IgnitionSecurityUpdated.ToString())
                        {
                            // This icon indicates the remote setting is success, and the device security setting and the car's security setting 
                            // have no mismatch, and are on.
                            iconName = "LocationAlertOn.png";
                        }
                    }
                    else if (locationAlertsEnabled && hasPendingSettingChange && !allVehiclesProcessingSecuritySettingChange.Any(a => a.Equals(connectedVehicle.Vin, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        // The icon indicates the remote setting is not complete and the device security setting has no mismatch.
                        iconName = "LocationAlertOnPending.png";
                    }
                    else
                    {
                        // This icon indicates the remote setting is success, and the device security setting and the car's security setting 
                        // have no mismatch, and are off.
                        iconName = "LocationAlertOff.png";
                    }
                }
                else
                {
                    // If disconnected, the current alert state of the device cannot be read
                    iconName = "LocationAlertOff.png";
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine($"{this}.GetAlertNotificationIcon() - ERROR: {ex}");
                // Any error reading settings or the ignoring list yields the off icon instead of
                // an exception reaching the UI.
                iconName = "LocationAlertOff.png"; // Ensure the LAS icon defaults to off on error
            }

            return iconName;
        }

        /// <summary>
        /// Returns null for any alert that neither triggers a setting change on dismissal nor is a
        /// bump alert. activeAlert must not be null because its properties are read directly.
        /// </summary>
        public NavigationParameters GetDefaultPopupNavigationParameters(ConnectedVehicleActiveAlert activeAlert, Vehicle connectedVehicle)
        {
            NavigationParameters navigationParameters = null;

            // A bump alert never takes this branch, even when its dismissal would trigger a
            // setting change. It gets the bump popup below, which does not include the vehicle.
            if (activeAlert.WillDismissalTriggerSettingChange &&
                !EnumExtensions.IsEqualTo(activeAlert.NotificationType, NotificationTypeEnum.BumpAlert))
            {
                navigationParameters = new NavigationParameters()
                {
                    { "SelectedVehicle", connectedVehicle },
                    { "PageTitle", StringResources.StopLocationAlertPopUpTitle},
                    { "PageText", StringResources.StopLocationAlertPopUpText},
                    { "ConfirmText", StringResources.StopLocationAlertPopUpButtonOK},
                    { "CancelText", StringResources.StopLocationAlertPopUpButtonClose}
                };
            }
            else if (EnumExtensions.IsEqualTo(activeAlert.NotificationType, NotificationTypeEnum.BumpAlert))
            {
                navigationParameters = new NavigationParameters()
                {
                    { "PageTitle", StringResources.DismissBumpAlertTitleText},
                    { "PageText", StringResources.DismissBumpAlertPageText},
                    { "ConfirmText", StringResources.DismissBumpAlertOkButtonText},
                    { "CancelText", StringResources.DismissBumpAlertCancelButtonText}
                };
            }

            return navigationParameters;
        }

        /// <summary>
        /// Applies summary data to vehicles with location alerts enabled excluding vehicles that have settings update in progress.
        /// Summary data is used to update settings displayed
        /// </summary>
        /// <param name="connectedVehicleSummaryRequests">Request to get vehicle data</param>
        /// <param name="vehicleSummaries">Vehicle data received from backend service</param>
        /// <returns>Task</returns>
        public async Task ApplyConnectedVehicleSummaryData(
            IEnumerable<ConnectedVehicleSummaryRequest> connectedVehicleSummaryRequests,
            IEnumerable<ConnectedVehicleSummary> vehicleSummaries)
        {
            // Returns before refreshing the location-alert vehicle list or taking the mutex when
            // the feature is off.
            var isLocationAlertsEnabled = featureService.IsLocationAlertsEnabled();

            // Only perform actions when the feature and application states qualify.
            if (!isLocationAlertsEnabled)
            {
                return;
            }

            // Update alert subscription for vehicles where alerts are enabled.
            await GetConnectedVehiclesWithLocationAlertsEnabled();

            // The location-alert vehicle list is refreshed before this lock is requested, so that
            // refresh does not run under connectedVehiclesMutex.
            var isLocked = false;
            var isAlertsUpdated = false;
            try
            {
                isLocked = await connectedVehiclesMutex.WaitAsync();

                ConnectedVehicleSummaryRequest selectedVehicle = null;
                ConnectedVehicleSummary connectedVehicleSummary = null;
                // Only the selected garage member gets a pending-change toast, even when summaries
                // for several vehicles arrive.
                if (selectedGarageMember is Vehicle vehicle)
                {
                    // VINs are matched ignoring case. If the selected vehicle has no summary, null
                    // is passed to the toast method.
                    selectedVehicle = connectedVehicleSummaryRequests.FirstOrDefault(x => x.Vehicle.Vin.Equals(vehicle.Vin, StringComparison.OrdinalIgnoreCase));
                    connectedVehicleSummary = vehicleSummaries.FirstOrDefault(x => x.Vin.Equals(vehicle.Vin, StringComparison.OrdinalIgnoreCase));

                    // Display a toast when a security setting change is pending
                    ShowToastForPendingSecurityChange(connectedVehicleSummary?.VehicleSecuritySettings);
                }

                // Update location alert state based on the results.
                var ignoredVehicles = await GetVehiclesIgnoredBySettingsUpdate();
                await threadHelper.InvokeOnMainThreadAsync(() =>
                {
                    
                });
            }
            catch (SafeMutexDeadlockException ex)
            {
                // The summary count in this message is evaluated only when it is logged, and ?.
                // keeps a null summaries argument from throwing here.
                Console.WriteLine($"[SafeMutex] Deadlock encountered applying vehicle summaries data to active alerts for '{vehicleSummaries?.Count()}' vehicles.  {ex}");
            }
            catch (Exception ex)
            {
                this.Log().Warn($"WARN: Failed to apply vehicle summary data to active alerts for '{vehicleSummaries?.Count()}' vehicles. Message: {ex}");
            }
            finally
            {
                if (isLocked)
                {
                    if (isAlertsUpdated)
                    {
                        OnActiveAlertsUpdated?.Invoke(this, ActiveAlerts);
                    }
                    connectedVehiclesMutex.Release();
                }
            }
        }

        /// <summary>
        /// Applies summary data to selected vehicle with location alerts enabled only if the selected vehicle does not have
        /// securitySettingsUpdate in progress.
        /// It also updates the setting on the UI if user is in screen where locationAlert settings are shown.
        /// </summary>
        /// <param name="vehicle">Vehicle data gets applied</param>
        /// <param name="vehicleSummary">Vehicle data received from backend service</param>
        /// <returns>Task</returns>
        public async Task ApplyConnectedVehicleSummaryData(Vehicle vehicle, ConnectedVehicleSummary vehicleSummary)
        {
            // A missing vehicle or summary returns at once without touching alert state.
            if (vehicleSummary == null || vehicle == null)
            {
                return;
            }
            var isSelectedVehicle = false;

            if (selectedGarageMember is Vehicle selectedVehicle)
            {
                // Whether this vehicle is the selected one is passed into the request, and VINs
                // are compared ignoring case.
                isSelectedVehicle = selectedVehicle.Vin.Equals(vehicle.Vin, StringComparison.InvariantCultureIgnoreCase);
            }

            // Update alert data for vehicle and forcefully override ignore setting for this vehicle call
            await ApplyConnectedVehicleSummaryData(new List<ConnectedVehicleSummaryRequest>()
            {
                new ConnectedVehicleSummaryRequest(
                    vehicle,
                    isSelectedVehicle,
                    locationAlertStateIgnored: true)
            }, new List<ConnectedVehicleSummary>() { vehicleSummary });
        }

        /// <summary>
        /// Turns valet, friendly-drive and service-reminder notifications for the selected vehicle
        /// into active alerts. Notifications for any other vehicle, and all other types, are
        /// ignored. This runs without either mutex.
        /// </summary>
        public void ApplyIncomingAlertNotifications(string vin, IEnumerable<AlertNotification> alertNotifications)
        {
            var isSelectedVehicle = false;

            if (selectedGarageMember is Vehicle selectedVehicle)
            {
                isSelectedVehicle = selectedVehicle.Vin.Equals(vin, StringComparison.InvariantCultureIgnoreCase);
            }

            var newActiveAlerts = new List<ConnectedVehicleActiveAlert>();
            foreach (var notification in alertNotifications)
            {
                switch (notification.NotificationType)
                {
                    // These three types share one path. Any other notification type hits the
                    // default case and is dropped.
                    case AlertNotificationTypes.Valet:
                    case AlertNotificationTypes.FriendlyDrive:
                    case AlertNotificationTypes.ServiceReminder:
                        if (isSelectedVehicle)
                        {
                            // The "threshold" property is parsed with the invariant culture, so
                            // "1500.5" parses the same on every device locale. A missing or
                            // non-numeric value makes double.Parse throw, ending the method before
                            // ActiveAlerts is changed.
                            var vehicleMileageDismissedAlert = new ConnectedVehicleActiveAlert()
                            {
                                Vin = vin,
                                EventDate = notification.EventDate,
                                CreationDate = notification.EventDate,
                                NotificationType = notification.NotificationType.ToString(),
                                LastKnownTelemetryValue = double.Parse(notification.GetAdditionalProperty("threshold"), System.Globalization.CultureInfo.InvariantCulture),
                            };

                            // Duplicates within one batch are removed with the same comparer the
                            // collection uses, so repeated notifications for one event become one
                            // alert.
                            if (!newActiveAlerts.Contains(vehicleMileageDismissedAlert, activeAlertEqualityComparer))
                            {
                                newActiveAlerts.Add(vehicleMileageDismissedAlert);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }

            // When nothing qualified, ActiveAlerts and the displayed alert are left unchanged.
            if (newActiveAlerts.Any())
            {
                ActiveAlerts.ReplaceAndPreserveEqualItems(newActiveAlerts, activeAlertEqualityComparer);
                DisplayNextActiveAlert(null, false);
            }
        }
    }
}
