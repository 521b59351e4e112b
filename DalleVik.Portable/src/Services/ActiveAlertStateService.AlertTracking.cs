/*
 * Drives the active-alert banner and the ignition-security popups for the selected garage member.
 * Garage, role-policy, network and connected-data property events update the selected member, its
 * cached security-setting value and the displayed alert. DisplayNextActiveAlert optionally
 * dismisses or deletes the current alert under connectedVehiclesMutex, then on the main thread
 * picks the first undismissed alert by priority and newest date and writes the banner properties.
 * Pending ignition-security states are polled through a scaled work-poll provider registered under
 * pollerMutex, whose task refreshes vehicle summaries through GetIgnitionSecurity. Location-alert
 * changes are posted as remote operations, the VIN is placed on ignore and watch lists, and a
 * one-shot timer refreshes that vehicle's alerts eight seconds later.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Polly;
using Splat;
using Polaris.ConnectedVehicle.Contracts;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity;
using DalleVik.RemoteOperations;
using DalleVik.RemoteOperations.Contracts;
using DalleVik.RemoteOperations.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.WorkPoller;
using DalleVik.Portable.Models.ConnectedVehicle.RemoteOperations;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSummary;
using RoleService.Contracts;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Shared logic for tracking alerts for the selected vehicle.
    /// This class will track the current active alert and any other active alert available
    /// for the selected garage member.
    /// </summary>
    public partial class ActiveAlertStateService : BindableBase, IActiveAlertStateService, IConnectedVehicleSummaryDataHandler, IEnableLogger
    {
        /// <summary>
        /// The checks run in a fixed order. A disabled feature, a null status or NotAvailable shows
        /// nothing. PendingOn or PendingOff shows at most one pending popup. Any other status shows
        /// a popup only when Summary is present: with a passcode set, the bypass flag in
        /// App.Current.Properties picks the passcode popup or the info popup; without one, the
        /// no-passcode popup opens. A null Summary shows nothing.
        /// </summary>
        public async Task ShowIgnitionSecurity(Vehicle vehicle, VehicleIgnitionSecurityStatus ignitionSecurityStatus)
        {
            //if the feature isn't enabled or the status is empty (none) don't show it
            if (!featureService.IsIgnitionSecurityEnabled())
            {
                return;
            }
            if (ignitionSecurityStatus == null || ignitionSecurityStatus.Status == IgnitionSecurityStatus.NotAvailable)
            {
                return;
            }

            if (ignitionSecurityStatus.Status == IgnitionSecurityStatus.PendingOff
                || ignitionSecurityStatus.Status == IgnitionSecurityStatus.PendingOn)
            {
                // When this popup is already showing, nothing more is opened. The recorded
                // instance id keeps repeated pending updates during polling from opening a
                // second pending popup.
                if (!navigationService.IsShowingPopup(ignitionSecurityPendingModalPageInstanceId))
                {
                    // The pending popup is told whether the pending change is toward On. Its page
                    // instance id is kept so that later pending updates can see it is still open.
                    INavigationResult navigationResult = await navigationService.NavigateToPopup<PageModels.IgnitionSecurityPendingStatusPopupPageModel>(
                        new NavigationParameters()
                        {
                            { "SelectedVehicle", vehicle},
                            { "IgnitionSecurityIsPendingOn", ignitionSecurityStatus.Status == IgnitionSecurityStatus.PendingOn }
                        });

                    // With a null result no id is recorded, so the next pending update tries to
                    // open the popup again.
                    if (navigationResult != null)
                    {
                        ignitionSecurityPendingModalPageInstanceId = navigationResult.PageInstanceId.Value;
                    }
                }

                return;
            }

            // Check for passcode
            if (ignitionSecurityStatus.Summary != null)
            {
                if (ignitionSecurityStatus.Summary.IsPasscodeSet)
                {
                    // True only for On; Off and every other non-pending status pass false under
                    // the same "IgnitionSecurityIsPendingOn" key.
                    bool isIgnitionOn = ignitionSecurityStatus.Status == IgnitionSecurityStatus.On;

                    // TryGetValue leaves value null when the key is absent, so in that case the
                    // info popup is shown rather than the passcode popup.
                    App.Current.Properties.TryGetValue(Models.IgnitionSecurityConstants.BypassIgnitionSecurityInfo, out object value);
                    if (value != null && (bool)value == true)
                    {
                        await navigationService.NavigateToPopup<PageModels.PasscodePopupPageModel>(new NavigationParameters()
                        {
                            { "SelectedVehicleId", vehicle.Guid },
                            { "IgnitionSecurityIsPendingOn", isIgnitionOn },
                        });
                    }
                    else
                    {
                        await navigationService.NavigateToPopup<PageModels.IgnitionSecurityInfoPopupPageModel>(new NavigationParameters()
                        {
                            { "SelectedVehicleId", vehicle.Guid },
                            { "IgnitionSecurityIsPendingOn", isIgnitionOn },
                        });
                    }
                }
                else
                {
                    // This popup needs no vehicle, so no parameters are passed.
                    await navigationService.NavigateToPopup<PageModels.NoPasscodeSetPopupPageModel>(null);
                }
            }
        }

        /// <summary>
        /// Parses the operation's string Code and Status case-insensitively into the enums and
        /// forwards them to the enum overload. If either parse fails, nothing is shown and nothing
        /// is logged. Enum.TryParse also accepts numeric strings, so "3" parses even when no member
        /// has that value. Any exception, including one from the forwarded call or from a null
        /// remoteOperation, is logged as a warning and not rethrown.
        /// </summary>
        public async Task ShowRemoteOperationsStatusDialog(RemoteOperation remoteOperation, string stateModifier = null)
        {
            try
            {
                bool commandCodeResult = Enum.TryParse<VehicleCommandCodes>(remoteOperation.Code, true, out VehicleCommandCodes commandCode);
                bool commandStatusResult = Enum.TryParse<VehicleCommandStatuses>(remoteOperation.Status, true, out VehicleCommandStatuses commandStatus);

                if (commandCodeResult && commandStatusResult)
                {
                    await this.ShowRemoteOperationsStatusDialog(commandCode, commandStatus, stateModifier);
                }
            }
            catch(Exception ex)
            {
                this.Log().Warn(ex, "Failed to parse RemoteOperations values for command code and/or status.");
            }
        }

        /// <summary>
        /// Maps a command code and status to a failure popup. Received shows nothing. Cancelled
        /// gives a remote-wake title for RemoteWake or a formatted ignition title for
        /// IgnitionSecurity. Timeout, VehicleNotTeleconnected, UnAcknowledged and Failed give the
        /// ignition title only for IgnitionSecurity. Every other status gives the remote-wake title
        /// only for RemoteWake. Any other pair leaves the title empty, and the method returns
        /// before opening a popup. The icon and confirm text are the same for every popup.
        /// </summary>
        public async Task ShowRemoteOperationsStatusDialog(VehicleCommandCodes commandCode, VehicleCommandStatuses status, string stateModifier = null)
        {
            //Get values based on command code and status
            string pageTitle = String.Empty;
            string pageText = String.Empty;
            // The same failure icon is used for every popup this method opens, because only
            // non-received statuses reach the popup.
            string iconSource = "RideCommandPlusFailed.png";
            string confirmText = StringResources.OkButtonText;

            if (status != VehicleCommandStatuses.Received)
            {
                switch (status)
                {
                    case VehicleCommandStatuses.Cancelled:
                        if (commandCode == VehicleCommandCodes.RemoteWake)
                        {
                            pageText = StringResources.RemoteOpsStatusMessageOperationFailed;
                            pageTitle = StringResources.RemoteOpsStatusTitleRemoteWakePreventedByConnection;
                        }
                        else if (commandCode == VehicleCommandCodes.IgnitionSecurity)
                        {
                            pageText = StringResources.RemoteOpsStatusMessageOperationFailed;
                            // stateModifier is upper-cased before formatting, so "on" becomes
                            // "ON". A null modifier gives a null argument, and String.Format
                            // renders that as an empty string.
                            pageTitle = String.Format(StringResources.RemoteOpsStatusTitleIgnitionSecurityFailedFormatted, stateModifier?.ToUpper());
                        }
                        break;
                    case VehicleCommandStatuses.Timeout:
                    case VehicleCommandStatuses.VehicleNotTeleconnected:
                    case VehicleCommandStatuses.UnAcknowledged:
                    case VehicleCommandStatuses.Failed:
                        if (commandCode == VehicleCommandCodes.IgnitionSecurity)
                        {
                            pageText = StringResources.RemoteOpsStatusMessageOperationFailed;
                            pageTitle = String.Format(StringResources.RemoteOpsStatusTitleIgnitionSecurityFailedFormatted, stateModifier?.ToUpper());
                        }
                        break;
                    // Reached by any status not listed above. Received cannot arrive here because
                    // it is filtered out before the switch.
                    default:
                        if (commandCode == VehicleCommandCodes.RemoteWake)
                        {
                            pageTitle = StringResources.RemoteOpsStatusTitleRemoteWakePreventedByConnection;
                            pageText = StringResources.RemoteOpsStatusMessageOperationFailed;
                        }
                        break;
                }

                // Both title and text must be set. Combinations that no case handles, such as
                // Timeout for RemoteWake, end here silently.
                if (string.IsNullOrEmpty(pageTitle) || string.IsNullOrEmpty(pageText))
                {
                    ///do not show dialog (api call may be skipped due to network issues)
                    return;
                }

                ///dialog for non-succesful rocs
                #pragma warning disable CA1416 // Validate platform compatibility
                await navigationService.NavigateToPopup<PageModels.RideCommandDefaultPopupPageModel>(new NavigationParameters
                {
                    { "PageTitle", pageTitle },
                    { "PageText", pageText },
                    { "IconSource", iconSource },
                    { "ConfirmText", confirmText},
                    { "ConfirmCommand", new CommandEx(async () =>
                        {
                            // The confirm button only closes this popup.
                            await navigationService.PopPopupAsync();
                        })
                    }
                });
                #pragma warning restore CA1416 // Validate platform compatibility
 
            }
        }

        /// <summary>
        /// Eligibility comes first. When RideCommand Plus subscriptions are enabled and the vehicle
        /// is connected-eligible, the vehicle needs a valid subscription; missing
        /// ConnectedVehicleData counts as no subscription, and the method returns. Otherwise the
        /// vehicle is treated as eligible. Under pollerMutex, expired providers are cleared, any
        /// provider already found for this VIN is unregistered, and a fresh one is registered.
        /// Replacing the provider on every call keeps at most the latest one running for a VIN.
        /// </summary>
        protected async Task RegisterIgnitionSecurityScaledProvider(Vehicle vehicle)
        {
            bool isLocked = false;
            bool isEligibleForDesiredState = true;
            if (featureService.IsRideCommandPlusSubscriptionsEnabled() && vehicle.IsConnectedEligible == true)
            {
                isEligibleForDesiredState = vehicle.ConnectedVehicleData?.HasValidRideCommandPlusSubscription ?? false;
            }
            if(!isEligibleForDesiredState)
            {
                return;
            }
            try
            {
                // The mutex is released in finally only when it was acquired, so a failed wait
                // never releases a slot it does not hold.
                isLocked = await pollerMutex.WaitAsync();
                await ClearExpiredScaledProviders();

                //Each time we have an update, stop providers that were return from the FindProvider method.
                if (FindIgnitionSecurityScaledProvider(vehicle.Vin) is WorkPollScaledProvider workPollScaledProvider)
                {
                    await workPoller.UnregisterWorkPollProvider(workPollScaledProvider.Id);
                    // The old provider is unregistered from the poller before its VIN entry is
                    // dropped from the local collection.
                    this.ignitionSecurityScaledProviders.Remove(vehicle.Vin);
                }

                // The desired-state function reads the vehicle's data each time it is evaluated,
                // not once at registration. It reports active only for PendingOn or PendingOff
                // while the feature is enabled, so the provider stops once the status settles.
                Func<Task<bool>> desiredStateFunc = () =>
                {
                    // Falls back to the Empty status when there is no connected data, which is not
                    // pending, so the provider is inactive.
                    VehicleIgnitionSecurityStatus status = vehicle.ConnectedVehicleData != null ? vehicle.ConnectedVehicleData.IgnitionSecurityStatus : VehicleIgnitionSecurityStatus.Empty;

                    bool isActive = false;

                    //Only need to poll when we have a pending ignition security status
                    if (featureService.IsIgnitionSecurityEnabled())
                    {
                        if (status.Status == IgnitionSecurityStatus.PendingOn
                            || status.Status == IgnitionSecurityStatus.PendingOff)
                        {
                            isActive = true;
                        }
                    }

                    return Task.FromResult(isActive);
                };

                Func<Task> providerTask = async () =>
                {
                    // The polled work refreshes the summary of whichever member is selected when
                    // it runs, not of the vehicle captured here.
                    await GetIgnitionSecurity();
                };

                // Built from the shared provider key, the refresh task, the combined app-state
                // flags (focused, paused, authenticated, network available), the desired-state
                // function and the value 15. Registration then passes a one-second TimeSpan.
                WorkPollScaledProvider newWorkPollScaledProvider = new WorkPollScaledProvider(
                IgnitionSecurityScaledProviderKey,
                providerTask,
                Portable.WorkPoller.PollerAppStateValue.AppFocused
                | Portable.WorkPoller.PollerAppStateValue.AppPaused
                | Portable.WorkPoller.PollerAppStateValue.UserAuthenticated
                | Portable.WorkPoller.PollerAppStateValue.HasNetworkConnectivity,
                desiredStateFunc,
                15);

                await workPoller.RegisterWorkPollProvider(newWorkPollScaledProvider, TimeSpan.FromSeconds(1));
            }
            finally
            {
                if (isLocked)
                {
                    pollerMutex.Release();
                }
            }
        }

        /// <summary>
        /// Runs only when the selected member is a Vehicle with a non-empty VIN and the feature is
        /// enabled. It sends one summary request that includes connectivity telemetry, starts the
        /// programmable region latch and latches only the IgnitionSecurity command. The result is
        /// applied through GetVehicleSummariesAndUpdate. Failures are logged as warnings and
        /// swallowed, so the polled task completes normally.
        /// </summary>
        protected async Task GetIgnitionSecurity()
        {
            if (this.selectedGarageMember != null && featureService.IsIgnitionSecurityEnabled())
            {
                if (this.selectedGarageMember is Vehicle vehicle)
                {
                    if (!string.IsNullOrEmpty(vehicle?.Vin))
                    {
                        try
                        {
                            var summaryRequest = new ConnectedVehicleSummaryRequest(vehicle, includeConnectivityTelemetry: true, startProgrammableRegionLatch: true)
                            {
                                LatchRemoteOperationCommands = new List<string>(new[] { VehicleCommandCodes.IgnitionSecurity.ToString() })
                            };

                            await connectedVehicleService.GetVehicleSummariesAndUpdate(new List<ConnectedVehicleSummaryRequest>() { summaryRequest });
                        }
                        catch (Exception ex)
                        {
                            this.Log().Warn(ex, "Get Ignition Security Status Failed.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds summary requests from persisted and cached data, then fetches and applies them in
        /// one batch.
        /// </summary>
        protected async Task GetConnectedVehiclesWithLocationAlertsEnabled()
        {
            //Load vehicles to be used for fetching location alerts in the background.
            List<ConnectedVehicleSummaryRequest> summaryRequests = await connectedVehicleService.GetVehicleSummaryRequestsBasedOnPersistedAndCachedData();

            // The summary service refuses an empty batch.
            if (summaryRequests.Any())
                await connectedVehicleService.GetVehicleSummariesAndUpdate(summaryRequests);
        }

        /// <summary>
        /// Starts a one-shot watch for a vehicle after its security settings are posted. The VIN
        /// goes into vehiclesProcessingSecuritySettingChange before the timer starts, and that is
        /// what lets later calls and property-change handling see it as busy. A
        /// SafeMutexDeadlockException raised during these steps is logged and not rethrown.
        /// </summary>
        protected void QueueWatchForVehicleSettingsChange(Vehicle vehicle)
        {
            try
            {
                // A VIN already being watched returns early, so repeated setting changes do not
                // stack timers for the same vehicle.
                if (IsVehicleProcessingSecuritySettingChange(vehicle.Vin))
                {
                    ///bail if we're already watching this vin
                    return;
                }

                Func<Task> providerTask = async () =>
                {
                    await this.GetActiveAlertsForConnectedVehicles(vehicle);
                };

                ///queue watch for this vin
                vehiclesProcessingSecuritySettingChange.Add(vehicle.Vin);

                ///fire/forget discrete timer on background thread to refresh VSS data after a short delay
                threadHelper.StartTimerOnBackgroundThread(TimeSpan.FromSeconds(8), () =>
                {
                    // The refresh task is started without being awaited. Returning false right
                    // after it makes the timer fire exactly once, eight seconds after being
                    // queued.
                    providerTask();

                    //return false to stop the timer
                    return false;
                });
            }
            catch (Exceptions.SafeMutexDeadlockException deadlockEx)
            {
                this.Log().Warn(deadlockEx, "[SafeMutex] Deadlock encountered queuing vehicle settings change delayed task.");
            }
        }

        /// <summary>
        /// Summaries for location-alert vehicles are refreshed before alerts are recomputed, so the
        /// alert pass sees current data.
        /// </summary>
        protected async void GarageService_OnGarageMembersChanged(object sender, IEnumerable<IGarageable> e)
        {
            await GetConnectedVehiclesWithLocationAlertsEnabled();
            await GetActiveAlertsForConnectedVehicles();
        }

        /// <summary>
        /// A member change counts when selection goes from something to null, from null to
        /// something, or between members with different GuidKeys. For example, a re-raise with the
        /// same vehicle is not a change; it still refreshes the cached location-alert setting below
        /// and then returns early.
        /// </summary>
        protected async void GarageService_OnSelectedGarageMemberChanged(object sender, IGarageable e)
        {
            //Update the current alert when the user changes garage members
            bool hasMemberChange = false;

            if (this.selectedGarageMember != null && e == null)
            {
                hasMemberChange = true;
            }
            else if (this.selectedGarageMember == null && e != null)
            {
                hasMemberChange = true;
            }
            else if (e != null && this.selectedGarageMember != null
                && this.selectedGarageMember.GuidKey != e.GuidKey)
            {
                hasMemberChange = true;
            }

            if (e is Vehicle selectedVehicle)
            {
                // Important to always update when member is changed.  ConnectedDataProperties are not referenced between vehicles
                // without explicit calls to GarageUpdated or RefreshSelectedGarageMember.
                this.lastSecuritySettingsLocationAlertsValue = GetVehicleSecuritySettingStatus(selectedVehicle);
            }

            if (!hasMemberChange)
            {
                return;
            }

            // Resets the pending-origin flag whenever the selection actually changes.
            this.IsStatusFromPending = false;

            //De-register the old member first
            if (this.selectedGarageMember != null)
            {
                // The old member's handler is removed before the new one is attached. Otherwise
                // property changes on a vehicle that is no longer selected would keep reaching
                // this service.
                if (this.selectedGarageMember.ConnectedDataProperties is INotifyPropertyChanged oldGarageConnectedDataProperty)
                {
                    oldGarageConnectedDataProperty.PropertyChanged -= GarageMember_ConnectedDataProperties_PropertyChanged;
                }
            }

            if (e == null)
            {
                //No member is selected now
                this.selectedGarageMember = null;
            }
            else if (e.GuidKey != this.selectedGarageMember?.GuidKey)
            {
                // Security settings are fetched only when absent. The fetch is awaited before
                // selectedGarageMember is reassigned, so during the await the previous member is
                // still recorded as selected.
                if (e.ConnectedDataProperties is ISecurityAwareConnectedData securityAwareData)
                {
                    if (securityAwareData.SecuritySettings == null)
                    {
                        securityAwareData.SecuritySettings = await GetSecuritySettingsForGarageMember(e);
                    }
                }

                //Register for change notifications
                if (e.ConnectedDataProperties is INotifyPropertyChanged newGarageConnectedDataProperty)
                {
                    newGarageConnectedDataProperty.PropertyChanged += GarageMember_ConnectedDataProperties_PropertyChanged;
                }

                //Set the new value for the selected member
                this.selectedGarageMember = e;
            }

            bool isLocked = false;
            try
            {
                // connectedVehiclesMutex is held while the display work is handed to the UI
                // thread. A deadlock exception is caught and written to the console, and the
                // method carries on.
                isLocked = await this.connectedVehiclesMutex.WaitAsync(30000);

                this.threadHelper.BeginInvoke(() =>
                {
                    // With alerts present, the current alert is dismissed and the next one chosen.
                    // With none, null skips dismissal, and the next-alert lookup falls back to
                    // connectivity text.
                    if (this.ActiveAlerts.Count() > 0)
                    {
                        this.DisplayNextActiveAlert(this.CurrentActiveAlert, true);
                    }
                    else
                    {
                        this.DisplayNextActiveAlert(null);
                    }
                });
            }
            catch (Exceptions.SafeMutexDeadlockException deadlockEx)
            {
                //Deadlock avoided; proceed with caution
                Console.WriteLine($"[SafeMutex] Deadlock encountered getting next alert for newly-selected garage member; alerts may be incorrect! {deadlockEx}");
            }
            finally
            {
                if (isLocked)
                {
                    connectedVehiclesMutex.Release();
                }
            }

            return;
        }

        /// <summary>
        /// Handler for the selected member's connected-data property changes, moved onto the UI
        /// thread. The cached location-alert setting value is updated on every change, but a
        /// dismissed alert is replaced only when the vehicle is not inside its post-change watch
        /// window, so that changes caused by this service's own posts do not re-raise the alert.
        /// </summary>
        protected void GarageMember_ConnectedDataProperties_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Marshall the property changed event to the UI thread
            this.threadHelper.BeginInvoke(() =>
            {
                if (this.selectedGarageMember is Vehicle selectedVehicle)
                {
                    ///if the TCU location alerts have changed then update the locally cached value
                    string newlastSecuritySettingsLocationAlertsValue = GetVehicleSecuritySettingStatus(selectedVehicle);
                    if (this.lastSecuritySettingsLocationAlertsValue != newlastSecuritySettingsLocationAlertsValue)
                    {
                        this.lastSecuritySettingsLocationAlertsValue = newlastSecuritySettingsLocationAlertsValue;

                        if (!IsVehicleProcessingSecuritySettingChange(selectedVehicle.Vin))
                        {
                            //queues task to replace the ALS alert passively if it was dismissed
                            TaskExtensions.Forget(TaskRunner.PostToMainThread<Vehicle>(async (vehicle) =>
                            {
                                // Replace the ALS alert passively if it was dismissed
                                connectedVehicleSecuritySettingsService.ReplaceDismissedAlert(vehicle);

                            }, selectedVehicle));
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Acts only when the policy's VIN matches the selected vehicle. The security settings are
        /// re-fetched with the updated policy and assigned on the main thread, so bound views see
        /// the change there.
        /// </summary>
        protected async void RolesService_OnVehiclePolicyUpdated(object sender, VehiclePolicyContract e)
        {
            //Check whether the currently selected vehicle is one of these
            if ((this.selectedGarageMember as Vehicle)?.Vin == e.Vin)
            {
                //Update VSS
                var garageMemberConnectedData = selectedGarageMember.ConnectedDataProperties;
                if (garageMemberConnectedData is ISecurityAwareConnectedData securityAwareData)
                {
                    // Update the security settings on the UI thread
                    await threadHelper.InvokeOnMainThreadAsync(async () => securityAwareData.SecuritySettings = await GetSecuritySettingsForGarageMember(selectedGarageMember, e));
                }
            }
        }

        /// <summary>
        /// Regaining connectivity with location alerts enabled re-evaluates the alerts. Any other
        /// case writes connectivity text instead, which shows the no-signal message offline or
        /// clears it once connected.
        /// </summary>
        protected void NetworkConnectivityService_InternetAccessChanged(object sender, InternetAccess e)
        {
            this.threadHelper.BeginInvoke(async () =>
            {
                if (e.CanMakeNetworkCall() && this.featureService.IsLocationAlertsEnabled())
                {
                    ///reevaluate the alert on main thread
                    await GetActiveAlertsForConnectedVehicles();
                }
                else
                {
                    SetActiveAlertNotificationText(e);
                }
            });
        }

        /// <summary>
        /// Merges VINs from pending settings-page changes with VINs whose summary data is being
        /// ignored, read under settingsChangeMutex. For example, {A} and {A, B} give A, B after
        /// Distinct. On a deadlock or any other error, the VINs added before the failure are
        /// returned, possibly none.
        /// </summary>
        protected async Task<IEnumerable<string>> GetVehiclesIgnoredBySettingsUpdate()
        {
            List<string> result = new List<string>();

            bool isSettingsChangeLocked = false;

            //merge pending settings changes from settings page with pending summary response requests
            try
            {
                isSettingsChangeLocked = await this.settingsChangeMutex.WaitAsync();

                result.AddRange(this.vehiclesProcessingSecuritySettingChange);
                result.AddRange(this.connectedVehicleSecuritySettingsService.GetVehiclesIgnoringSummaryData());
            }
            catch (Exceptions.SafeMutexDeadlockException deadlockEx)
            {
                this.Log().Warn(deadlockEx, "[SafeMutex] Deadlock encountered attempting to find vehicles ignored by settings update; returning empty list.");
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to get vehicles ignored by settings update.");
            }
            finally
            {
                if (isSettingsChangeLocked)
                {
                    settingsChangeMutex.Release();
                }
            }

            // Distinct removes a VIN that appears in both sources.
            return result.Distinct();
        }

        /// <summary>
        /// Returns false when the vehicle has no connected data, when security settings are still
        /// null after a fetch, or when the stored state already equals the new one. Otherwise the
        /// state is written, status is set to Pending, the settings are sent, and the banner is
        /// refreshed. The return value is the result of the send.
        /// </summary>
        protected async Task<bool> ApplyNewLocationAlertStateValue(
            Vehicle vehicle,
            VehicleSecurityStateValue newLocationAlertState)
        {
            //Update the new Location Alert value in the Vehicle Account
            bool result = false;
            if (vehicle?.ConnectedVehicleData == null)
            {
                return result;
            }

            if (vehicle.ConnectedVehicleData.SecuritySettings == null)
            {
                vehicle.ConnectedVehicleData.SecuritySettings = await GetSecuritySettingsForGarageMember(vehicle);
            }

            var securitySettings = vehicle.ConnectedVehicleData.SecuritySettings;
            if (securitySettings != null
                && securitySettings.LocationAlertState != newLocationAlertState.ToString())
            {
                // State is compared and stored as the enum's name string, so On is written as
                // "On".
                securitySettings.LocationAlertState = newLocationAlertState.ToString();
                securitySettings.Status = VehicleSecurityStatusValue.Pending.ToString();

                result = await this.SendUpdatedLocationAlertSettings(vehicle, securitySettings);

                ///update the displayed state
                this.DisplayNextActiveAlert(this.CurrentActiveAlert, true);
            }

            return result;
        }

        /// <summary>
        /// All work runs on the main thread and is not awaited by the caller. When a current alert
        /// is passed with dismissAlert, it is deleted (also removed from the dismissed list) or
        /// dismissed under connectedVehiclesMutex. Then the next undismissed alert is chosen; if
        /// there is none, connectivity text replaces the banner. Otherwise the banner fields are
        /// set. For example, passing a current alert whose next is a geofence alert for "Trail"
        /// with alias "Guest" and text "Left zone" gives "Trail (Guest) - Left zone".
        /// </summary>
        protected void DisplayNextActiveAlert(ConnectedVehicleActiveAlert currentAlert, bool dismissAlert = false, bool deleteCurrentAlert = false)
        {
            TaskExtensions.Forget(threadHelper.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    bool triedCurrentAlert = false;
                    bool hasCurrentAlert = currentAlert != null;

                    if (currentAlert != null && dismissAlert)
                    {
                        bool isLocked = false;

                        try
                        {
                            isLocked = await this.connectedVehiclesMutex.WaitAsync();

                            if (deleteCurrentAlert)
                            {
                                // Removing a deleted alert from the dismissed list keeps a stale
                                // entry from hiding a later alert with the same VIN, type and
                                // creation date.
                                this.DeleteActiveAlert(currentAlert);

                                //Also attempt to remove it from the dismissed alerts list in case it's there
                                TryRemoveDismissedAlert(currentAlert);
                            }
                            else
                            {
                                // DismissCurrentAlert acts on the CurrentActiveAlert property, not
                                // on the currentAlert argument.
                                DismissCurrentAlert();
                            }

                            triedCurrentAlert = true;
                        }
                        catch (Exceptions.SafeMutexDeadlockException deadlockEx)
                        {
                            //Deadlock avoided; proceed with caution
                            Console.WriteLine($"[SafeMutex] Deadlock encountered dismissing or deleting current alert; proceeding with next alert anyway: {deadlockEx}");
                        }
                        finally
                        {
                            if (isLocked)
                            {
                                connectedVehiclesMutex.Release();
                            }
                        }
                    }

                    // Evaluated after any dismissal above, so a just-dismissed alert is skipped.
                    ConnectedVehicleActiveAlert nextAlert = this.NextActiveAlert;

                    if (nextAlert == null)
                    {
                        // With no undismissed alert, the banner shows the connectivity state, and
                        // the tappable flag and current alert are cleared there.
                        this.SetActiveAlertNotificationText(networkConnectivityService.InternetAccess);
                        return;
                    }

                    this.IsActiveAlertTappable = nextAlert != null;
                    this.CurrentActiveAlert = nextAlert;
                    // The plain alert text stays when no current alert was passed or when the
                    // alert's notification is ignored.
                    this.ActiveAlertNotificationText = nextAlert.AlertText;

                    ///notification text is ignored later in OnAlertChanged if the next alert is null (empty active alert list)
                    if (hasCurrentAlert && nextAlert != null)
                    {
                        ///do not show alert notification if the text is listed in IgnoreAlertNotification (such as purposefully skipped vin)
                        if (!this.IgnoreAlertNotificationText(nextAlert))
                        {
                            ///create the full text to display
                            StringBuilder fullTextBuilder = new StringBuilder();
                            // The header is non-empty only for geofence and bump alerts whose VIN
                            // matches a vehicle with location alerts enabled.
                            string locationAlertHeaderString = this.GetLocationAlertNotificationHeaderString(nextAlert);

                            if (!string.IsNullOrEmpty(locationAlertHeaderString))
                            {
                                fullTextBuilder.Append(locationAlertHeaderString);

                                if (!string.IsNullOrEmpty(nextAlert.OwnerAlias))
                                {
                                    fullTextBuilder.Append($" ({nextAlert.OwnerAlias})");
                                }
                                fullTextBuilder.Append(" - ");

                            }

                            fullTextBuilder.Append(nextAlert.AlertText);

                            this.ActiveAlertNotificationText = fullTextBuilder.ToString();
                        }
                    }

                    if (nextAlert != null)
                    {
                        // The type and dismissable flag always come from the alert that is now
                        // displayed.
                        this.ActiveAlertNotificationType = nextAlert.CalculatedNotificationType;
                        this.IsActiveAlertDismissable = nextAlert.IsDismissable;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged here because the task is forgotten, so nothing else
                    // would observe them.
                    this.Log().Warn(ex);
                }
            }));
        }

        /// <summary>
        /// The first alert, by priority and then newest, that has not been dismissed.
        /// </summary>
        protected ConnectedVehicleActiveAlert NextActiveAlert =>
            ActiveAlerts.OrderBy(a => a.Priority).ThenByDescending(a => a.CreationDate).FirstOrDefault(a => !HasAlertBeenDismissed(a));

        protected void DeleteActiveAlert(ConnectedVehicleActiveAlert alert) => ClearActiveAlertNotification(alert, null, true);

        /// <summary>
        /// No banner text for an alert without text or for a vehicle whose summary data is being skipped.
        /// </summary>
        protected bool IgnoreAlertNotificationText(ConnectedVehicleActiveAlert alert) =>
            string.IsNullOrEmpty(alert.AlertText) || connectedVehicleSecuritySettingsService.IsVehicleIgnoringSummaryData(alert.Vin);

        /// <summary>
        /// The vehicle's name for geofence and bump alerts; empty for the other types.
        /// </summary>
        protected string GetLocationAlertNotificationHeaderString(ConnectedVehicleActiveAlert alert) =>
            alert.CalculatedNotificationType == NotificationTypeEnum.GeofenceBreach || alert.CalculatedNotificationType == NotificationTypeEnum.BumpAlert
                ? ConnectedVehiclesWithLocationAlertsEnabled.FirstOrDefault(v => v.Vin == alert.Vin)?.Name ?? string.Empty
                : string.Empty;

        /// <summary>
        /// Deleted alerts, and alerts whose expiration is at or before the current UTC time, count
        /// as dismissed. A SecuritySettingChangePending alert also counts when the preference
        /// stored under its VIN equals that type's name. Otherwise an alert is dismissed only if
        /// the dismissed list holds an entry with the same VIN, notification type and exact
        /// creation date.
        /// </summary>
        protected bool HasAlertBeenDismissed(ConnectedVehicleActiveAlert alert)
        {
            bool isAlertDismissed = false;

            //If the notification is deleted, or expired, dismiss it.
            if (alert.DeletionDate != null || (alert.ExpirationDate != null && alert.ExpirationDate <= DateTime.UtcNow))
            {
                return true;
            }

            //Check whether there's a more recent alert in the list of dismissed alerts
            ConnectedVehicleActiveAlert alertInDismissedList = dismissedAlerts
                .OrderByDescending(a => a.CreationDate)
                .FirstOrDefault(a => a.Vin == alert.Vin
                    && a.NotificationType == alert.NotificationType
                    && a.CreationDate == alert.CreationDate);

            //Check Remote Operations VSS awaiting response
            if (EnumExtensions.IsEqualTo(alert.NotificationType, NotificationTypeEnum.SecuritySettingChangePending, StringComparison.InvariantCultureIgnoreCase))
            {
                // An absent preference returns the empty default, which never matches, so the
                // pending alert is shown.
                string isMatching = xamarinEssentialsService.PreferencesGet(alert.Vin, String.Empty);

                ///No need to check alert.creationdate; this message is not delivered by the alert service
                if (isMatching == NotificationTypeEnum.SecuritySettingChangePending.ToString())
                {
                    return true;
                }
            }

            // The match needs an exact CreationDate, so a newer alert of the same type for the
            // same VIN is not hidden by an older dismissal.
            if (alertInDismissedList != null)
            {
                isAlertDismissed = true;
            }

            return isAlertDismissed;
        }

        /// <summary>
        /// Adds the current alert only if it is not already treated as dismissed, which avoids
        /// duplicate entries and skips deleted or expired alerts.
        /// </summary>
        protected void DismissCurrentAlert()
        {
            if (CurrentActiveAlert != null && !HasAlertBeenDismissed(CurrentActiveAlert))
            {
                dismissedAlerts.Add(CurrentActiveAlert);
            }
        }

        /// <summary>
        /// Removes only the first match found; duplicate entries, if any, remain.
        /// </summary>
        protected void TryRemoveDismissedAlert(ConnectedVehicleActiveAlert alert)
        {
            ConnectedVehicleActiveAlert alertInDismissedList = dismissedAlerts
                .OrderByDescending(a => a.CreationDate)
                .FirstOrDefault(a => a.Vin == alert.Vin
                    && a.NotificationType == alert.NotificationType
                    && a.CreationDate == alert.CreationDate);

            if (alertInDismissedList != null)
            {
                this.dismissedAlerts.Remove(alertInDismissedList);
            }
        }

        /// <summary>
        /// Marks the VIN to ignore summary data before posting, so incoming summaries do not
        /// overwrite the pending state. Both command codes are sent in one remote-operation post
        /// keyed by their numerical codes. After the post succeeds, a delayed refresh is queued,
        /// OnLocationAlertsSettingsChanged is raised, and true is returned. Any failure is logged,
        /// and false is returned.
        /// </summary>
        protected async Task<bool> SendUpdatedLocationAlertSettings(Vehicle vehicle, VehicleSecuritySettings securitySettings)
        {
            bool result = false;

            try
            {
                //Ignore updated summary data while we update the remote operations
                this.connectedVehicleSecuritySettingsService.AddVehicleToIgnoreSummaryData(vehicle.Vin);

                Dictionary<string, object> bumpAlertParameters = new Dictionary<string, object>() { { "enable", securitySettings.BumpAlert } };

                // Location alerts are enabled only when the stored state matches On
                // case-insensitively; "on" gives true, and "Off" or null gives false.
                Dictionary<string, object> locationAlertParameters = new Dictionary<string, object>() { { "enable", EnumExtensions.IsEqualTo(securitySettings.LocationAlertState, VehicleSecurityStateValue.On, StringComparison.InvariantCultureIgnoreCase) } };

                var parameters = new Dictionary<string, IDictionary<string, object>>()
                {
                    { VehicleCommandCodes.BumpAlert.GetNumericalCode(), bumpAlertParameters },
                    { VehicleCommandCodes.LocationSecurity.GetNumericalCode(), locationAlertParameters }
                };

                await this.remoteOperationsServiceClient.PostRemoteOperationsAsync(securitySettings.Vin, parameters);

                // Queued only after the post succeeds, so the eight-second refresh reads data that
                // follows the change.
                this.QueueWatchForVehicleSettingsChange(vehicle);

                this.OnLocationAlertsSettingsChanged?.Invoke(this, vehicle);

                result = true;
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to send updated location alert settings to remote operations.");
            }

            return result;
        }

        /// <summary>
        /// Clears the current alert and makes the banner non-tappable before showing connectivity.
        /// Offline, the banner shows the poor-connectivity message when one is set, or else the
        /// no-signal string; the type is NetworkIssue, and it cannot be dismissed. Online, only the
        /// exact no-signal string is cleared; any other existing text stays.
        /// </summary>
        protected void SetActiveAlertNotificationText(InternetAccess connectivityStatus)
        {
            this.IsActiveAlertTappable = false;
            this.CurrentActiveAlert = null;

            //Check and display whether we have network connectivity or not first (also clears expired alerts)
            if (!connectivityStatus.CanMakeNetworkCall())
            {
                this.ActiveAlertNotificationText = !String.IsNullOrEmpty(PoorConnectivityMessage)
                                    ? PoorConnectivityMessage
                                    : StringResources.NetworkInfoDrawerViewNoDataSignal;

                this.ActiveAlertNotificationType = NotificationTypeEnum.NetworkIssue;
                this.IsActiveAlertDismissable = false;

                return;
            }
            else if (ActiveAlertNotificationText == StringResources.NetworkInfoDrawerViewNoDataSignal)
            {
                // Connectivity has returned, so the no-signal text is removed and the banner stays
                // non-dismissable.
                this.IsActiveAlertDismissable = false;
                this.ActiveAlertNotificationText = String.Empty;
            }
        }
    }
}
