/*
 * Chooses which connected-vehicle alert to surface next and turns security-setting status changes
 * into user feedback. DisplayNextActiveAlert can first clear the current alert, then filters
 * ActiveAlerts to known notification types, ranks them, and walks them to pick one alert for the
 * selected vehicle and one banner alert overall. For each alert it looks up the vehicle under
 * connectedVehiclesMutex. The picks then update SelectedVehicleActiveAlert and the notification
 * text. PublishSecuritySettingsStatus remembers a Pending status until a later Success, then
 * closes the pending popup, raises an event and shows a toast.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Polly;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Messaging;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Dto;
using DalleVik.Portable.PageModels;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.Services
{
    public partial class ActiveAlertStateService : BindableBase, IActiveAlertStateService, IConnectedVehicleSummaryDataHandler, IEnableLogger
    {
        /// <summary>
        /// dismissAlert clears the currently selected alert before choosing, and deleteCurrentAlert
        /// is passed through to that clear; failures inside the selection are logged, and whatever
        /// was picked so far is still applied at the end.
        /// </summary>
        private async Task DisplayNextActiveAlert(bool dismissAlert, bool deleteCurrentAlert)
        {
            // Declared outside the try so the code after the catch can apply partial results.
            ConnectedVehicleActiveAlert alertToShow = null;
            ConnectedVehicleActiveAlert selectedVehicleAlert = null;
            Vehicle vehicle = null;
            // vehicle is reused across iterations, while alertVehicle keeps the vehicle that
            // belongs to alertToShow.
            Vehicle alertVehicle = null;

            try
            {
                // Get currently showing notification, if any
                ConnectedVehicleActiveAlert currentAlert = SelectedVehicleActiveAlert;

                // Dismiss (if we need or can) the currently displayed alert (if any)
                if (dismissAlert && currentAlert != null)
                {
                    // An alert without a VIN is not cleared here; it stays selected until the end
                    // of this method replaces it.
                    if (!string.IsNullOrEmpty(currentAlert.Vin))
                    {
                        ClearActiveAlertNotification(currentAlert, null, deleteCurrentAlert);
                    }
                }

                // if nothing selected, don't display an alert
                if (selectedGarageMember == null)
                {
                    // With no selected garage member, all alert state is reset and the method
                    // returns early, so the selected-alert event below is not raised.
                    ResetAllAlertData("SelectedGarageMember null");
                    return;
                }

                // Lower Priority values come first, and within a priority the newest alert wins:
                // priorities 1 (older), 1 (newer), 2 are visited as newer 1, older 1, 2. The type
                // check lowercases NotificationType, so the known-types set must hold lowercase
                // names.
                var alertsToProcess = ActiveAlerts
                    .Where(a => knownActiveAlertNotificationTypes.Contains(a.NotificationType.ToLower()))
                    .OrderBy(a => a.Priority)
                    .ThenByDescending(a => a.CreationDate);

                foreach (var alert in alertsToProcess)
                {
                    // A selected-vehicle pick also sets alertToShow, so in practice the loop stops
                    // right after the first alert for the selected vehicle.
                    if (alertToShow != null && selectedVehicleAlert != null)
                    {
                        break;
                    }

                    // the notification has been dismissed, iterate to the next
                    if (HasAlertBeenDismissed(alert))
                    {
                        continue;
                    }
                    bool mutexAcquired = false;
                    // Get the alerted vehicle by VIN
                    try
                    {
                        // Release in the finally block runs only when the wait reported success.
                        mutexAcquired = await connectedVehiclesMutex.WaitAsync();
                        // Secured-location alert types only match vehicles that have location
                        // alerts enabled; other types search every garage vehicle by VIN.
                        vehicle = knownSecuredLocationAlertNotificationTypes
                            .Contains(alert.NotificationType.ToLower(), StringComparer.InvariantCultureIgnoreCase)
                            ? ConnectedVehiclesWithLocationAlertsEnabled.FirstOrDefault(a => a.Vin == alert.Vin)
                            : garageService.SkuGarageMembers.OfType<Vehicle>().FirstOrDefault(a => a.Vin == alert.Vin);
                    }
                    catch (Exception e)
                    {
                        this.Log().Warn(e, "Failed to find alerted vehicle from collection while processing next alert.");
                    }
                    finally
                    {
                        if (mutexAcquired)
                        {
                            connectedVehiclesMutex.Release();
                        }
                    }

                    if (vehicle == null)
                    {
                        Console.WriteLine($"[ActiveAlerts] ERROR: could not find connected vehicle in ConnectedVehiclesWithLocationAlertsEnabled by VIN='{alert.Vin}'!  (count='{ConnectedVehiclesWithLocationAlertsEnabled.Count}')");
                        // Alerts whose vehicle cannot be found are skipped.
                        continue;
                    }

                    // alert for a secured vehicle, but we don't know the enable location alerts setting
                    if (vehicle.ConnectedVehicleData?.SecuritySettings == null)
                    {
                        Console.WriteLine($"[ActiveAlerts] Connected vehicle '{vehicle.Vin}' found, but does not yet have security settings; populating.");

                        // Security settings are fetched on demand and stored on the vehicle, so
                        // later passes skip the fetch.
                        if (vehicle.ConnectedVehicleData == null)
                        {
                            vehicle.ConnectedVehicleData = new ConnectedVehicleData();
                        }

                        var cvData = vehicle.ConnectedVehicleData;

                        cvData.SecuritySettings = await GetSecuritySettingsForGarageMember(vehicle);
                    }

                    // A location alert state of Off prevents location-based alerts
                    if (knownSecuredLocationAlertNotificationTypes.Contains(alert.NotificationType.ToLower(), StringComparer.InvariantCultureIgnoreCase))
                    {
                        var locationAlertState = vehicle.ConnectedVehicleData.SecuritySettings.LocationAlertState;
                        // Only an explicit Off state, in any letter case, suppresses location
                        // alerts; any other state lets the alert through.
                        if (locationAlertState.IsEqualTo(VehicleSecurityStateValue.Off, StringComparison.InvariantCultureIgnoreCase))
                        {
                            Console.WriteLine($"[ActiveAlerts] Connected vehicle '{vehicle.Vin}' has a location alert state of '{locationAlertState}' (or is not permitted) - no alerts will be processed.");
                            continue;
                        }
                    }

                    // True only when the selected garage member is a Vehicle with the alert's VIN.
                    var vehicleSelected = selectedGarageMember is Vehicle selectedVehicle && selectedVehicle.Vin == alert.Vin;

                    // A pending security-change alert is hidden while that vehicle is still
                    // processing the change.
                    if (alert.NotificationType.IsEqualTo(NotificationTypeEnum.SecuritySettingChangePending, StringComparison.InvariantCultureIgnoreCase)
                        && IsVehicleProcessingSecuritySettingChange(alert.Vin))
                    {
                        continue;
                    }

                    if (vehicleSelected)
                    {
                        // Only the highest-ranked alert for the selected vehicle is kept.
                        if (selectedVehicleAlert != null)
                        {
                            continue;
                        }

                        selectedVehicleAlert = alert;
                        // This also replaces a banner alert taken earlier from another vehicle, so
                        // the selected vehicle's alert takes precedence.
                        alertToShow = selectedVehicleAlert;
                    }
                    else if (alert.NotificationType.IsEqualTo(NotificationTypeEnum.GeofenceBreach, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (alertToShow != null)
                        {
                            continue;
                        }

                        alertToShow = alert;
                    }
                    else if (!alert.NotificationType.IsEqualTo(NotificationTypeEnum.SecuritySettingChangePending, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (alertToShow != null)
                        {
                            continue;
                        }

                        alertToShow = alert;
                    }

                    // Keeps the banner text tied to the vehicle that raised the alert.
                    if (alertToShow == alert)
                    {
                        alertVehicle = vehicle;
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Failed to display next active alert.");
            }

            // if the selected vehicle alert is different from current, show it ...
            if (!activeAlertEqualityComparer.Equals(SelectedVehicleActiveAlert, selectedVehicleAlert))
            {
                SelectedVehicleActiveAlert = selectedVehicleAlert;
                OnSelectedVehicleActiveAlertUpdated?.Invoke(this, SelectedVehicleActiveAlert);
            }

            // show alert notification
            if (alertToShow != null && alertVehicle != null)
            {
                SetActiveAlertNotificationText(alertToShow, alertVehicle);
            }
            else if (alertToShow == null && SelectedVehicleActiveAlert == null)
            {
                ClearActiveAlertNotification(null, null, false);
            }
        }
        private async Task ShowEvBatteryAlertDialog(Vehicle vehicle, NotificationTypeEnum notificationType)
        {
            // The very-low message is the default and the critical message is used only for
            // EvCriticalLowBattery, while the title always uses the critical title; confirming
            // just closes the popup.
            var dialogMessage = string.Format(StringResources.EVVeryLowBatteryDialogFormatText, vehicle.Name);

            if (notificationType == NotificationTypeEnum.EvCriticalLowBattery)
            {
                dialogMessage = string.Format(StringResources.EVCriticalLowBatteryDialogFormatText, vehicle.Name);
            }

            await this.navigationService.NavigateToPopup<RideCommandDefaultPopupPageModel>(new NavigationParameters
            {
                { "PageTitle", StringResources.EVCriticalLowBatteryDialogTitle },
                { "PageText", dialogMessage },
                { "IconSource", "EvLowBatteryIcon.png" },
                { "ConfirmText", StringResources.OkButtonText },
                {
                    "ConfirmCommand", new CommandEx(async () =>
                    {
                        await this.navigationService.PopPopupAsync();
                    })
                }

            });
        }
        public void PublishSecuritySettingsStatus(VehicleSecuritySettings securitySettings, string vehicleSecuritySettingsStatus, bool IsLocationAlertsEnabled)
        {
            // IsStatusFromPending latches on a Pending status and is cleared only by a later
            // Success while location alerts are enabled. For example, Pending followed by Success
            // closes the popup, raises the event and shows the toast, but Success without an
            // earlier Pending does nothing.
            if (vehicleSecuritySettingsStatus.IsEqualTo(VehicleSecurityStatusValue.Pending, StringComparison.InvariantCultureIgnoreCase))
            {
                IsStatusFromPending = true;
            }

            if (IsStatusFromPending & IsLocationAlertsEnabled)
            {
                if (!string.IsNullOrEmpty(vehicleSecuritySettingsStatus) && vehicleSecuritySettingsStatus.IsEqualTo(VehicleSecurityStatusValue.Success, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The pending popup is popped only if it belongs to this VIN and is still
                    // showing, and the record is cleared for that VIN either way.
                    if (lastPendingModalShownForVin?.Item1 == securitySettings.Vin)
                    {
                        if (navigationService.IsShowingPopup(lastPendingModalShownForVin.Item2))
                        {
                            navigationService.PopPopupAsync();
                        }

                        lastPendingModalShownForVin = null;
                    }

                    OnVehicleSecuritySettingsStatusApplied?.Invoke(this, true);
                    IsStatusFromPending = false;
                    var toastMessage = new ToastConfig(StringResources.LocationAlertOnText);
                    toastMessage.SetPosition(ToastPosition.Top);
                    dialogService.Toast(toastMessage);
                    // The preference stored under the vehicle's VIN is removed once the change has
                    // been applied.
                    xamarinEssentialsService.PreferencesRemove(securitySettings.Vin);
                }
            }
        }
    }
}
