/*
 * Turns a vehicle's remote wake state and modifier into one active alert for a Vin, after first
 * clearing that Vin's earlier remote wake alerts from the shared ActiveAlerts collection. The
 * Limited, LowBattery, SessionOpen and too-many-requests cases set a banner text and notification
 * type, plus a tap action that opens the remote ops status popup for that type. Processing sets a
 * banner without a tap action. Any other ineligible reason leaves the alert blank and opens a
 * failure popup on the UI thread instead. Network changes are handled on their own, by refreshing
 * the alert notification text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Xml.Linq;
using Polly;
using Polly.Retry;
using Polly.Timeout;
using Splat;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSummary;
using DalleVik.Portable.PageModels;
using DalleVik.RemoteOperations.Models.TcuPlatform;

namespace DalleVik.Portable.Services
{
    public partial class ActiveAlertStateService : BindableBase, IActiveAlertStateService, IConnectedVehicleSummaryDataHandler, IEnableLogger
    {
        /// <summary>
        /// Every existing remote wake alert of a known type for this Vin is removed before
        /// one alert is built from the current state. The returned alert has an empty
        /// NotificationType when no banner applies.
        /// </summary>
        protected ConnectedVehicleActiveAlert CreateAlertForRemoteWake(string vin, ConnectedVehicleData connectedVehicleData)
        {
            // Clear all Alerts for vehicle that are Remote Wake Alerts (all statuses)
            foreach (var temp in ActiveAlerts.Where(a => a.Vin == vin && knownRemoteWakeTypes.Contains(a.NotificationType)).ToList())
                ActiveAlerts.Remove(temp);

            // The alert holds only the Vin until a case fills it in, so unmatched paths return it
            // with banner and type still at their initial values.
            var alertForVehicle = new ConnectedVehicleActiveAlert
            {
                Vin = vin
            };

            // The state picks the branch; the modifier, and for Ineligible a command modifier,
            // narrows it to a specific alert.
            switch (connectedVehicleData.TcuRemoteWakeState)
            {
                case RemoteWakeStates.Enabled:
                    if (connectedVehicleData.TcuRemoteWakeStateModifier == RemoteWakeStateModifiers.Limited)
                    {
                        alertForVehicle.CustomBannerText = StringResources.RemoteOpsAlertBannerVehicleFeaturesLimited;
                        alertForVehicle.NotificationType = NotificationTypeEnum.RemoteWakeIsLimited.ToString();
                        // The lambda reads NotificationType when tapped, which by then holds the
                        // name of RemoteWakeIsLimited, so that string is passed to the popup.
                        alertForVehicle.OnAlertTappedExecution = async () =>
                        {
                            await navigationService.NavigateToPopup<RemoteOpsStatusPopupPageModel>(alertForVehicle.NotificationType);
                        };
                    }
                    else
                    {
                        // Enabled with any modifier other than Limited needs no banner, so both
                        // fields are blanked.
                        alertForVehicle.CustomBannerText = string.Empty;
                        alertForVehicle.NotificationType = string.Empty;
                    }
                    break;
                // No OnAlertTappedExecution is assigned here, unlike the limited and unavailable
                // banners.
                case RemoteWakeStates.Processing:
                    alertForVehicle.CustomBannerText = StringResources.RemoteOpsAlertBannerVehicleIsWaking;
                    alertForVehicle.NotificationType = NotificationTypeEnum.RemoteWakeIsProcessing.ToString();
                    break;
                case RemoteWakeStates.Unavailable:
                    // Modifiers are tested in this order; Unavailable with any modifier other than
                    // these three leaves the alert unchanged.
                    if (connectedVehicleData.TcuRemoteWakeStateModifier == RemoteWakeStateModifiers.LowBattery)
                    {
                        alertForVehicle.CustomBannerText = StringResources.RemoteOpsAlertBannerVehicleFeaturesUnavailable;
                        alertForVehicle.NotificationType = NotificationTypeEnum.RemoteWakePreventedByBattery.ToString();
                        alertForVehicle.OnAlertTappedExecution = async () =>
                        {
                            await navigationService.NavigateToPopup<RemoteOpsStatusPopupPageModel>(alertForVehicle.NotificationType);
                        };
                    }
                    else if (connectedVehicleData.TcuRemoteWakeStateModifier == RemoteWakeStateModifiers.SessionOpen)
                    {
                        alertForVehicle.CustomBannerText = StringResources.RemoteOpsAlertBannerVehicleFeaturesUnavailable;
                        alertForVehicle.NotificationType = NotificationTypeEnum.RemoteWakePreventedByConnection.ToString();
                        alertForVehicle.OnAlertTappedExecution = async () =>
                        {
                            await navigationService.NavigateToPopup<RemoteOpsStatusPopupPageModel>(alertForVehicle.NotificationType);
                        };
                    }
                    else if (connectedVehicleData.TcuRemoteWakeStateModifier == RemoteWakeStateModifiers.Ineligible)
                    {
                        // The ineligible reason is read from the RemoteBlinkLights command's
                        // modifier and compared with TcuAwakeTooManyTimes, ignoring case.
                        if (connectedVehicleData.FindCommandModifier(DalleVik.RemoteOperations.Models.VehicleCommandCodes.RemoteBlinkLights).IsEqualTo(RemoteWakeEligibleModifiers.TcuAwakeTooManyTimes, StringComparison.InvariantCultureIgnoreCase))
                        {
                            alertForVehicle.CustomBannerText = StringResources.RemoteOpsAlertBannerVehicleFeaturesUnavailable;
                            alertForVehicle.NotificationType = NotificationTypeEnum.RemoteWakePreventedByTooManyRequests.ToString();
                            alertForVehicle.OnAlertTappedExecution = async () =>
                            {
                                await navigationService.NavigateToPopup<RemoteOpsStatusPopupPageModel>(alertForVehicle.NotificationType);
                            };
                        }
                        else
                        {
                            // What we consider a "failure" is denoted by an ineligible command UNLESS it's for the specific reasons above,
                            // which are considered "acceptable" failures (e.g., we know it's why it failed and there's nothing to do about it).  Otherwise
                            // we show the Remote Wake failure pop-up.
                            alertForVehicle.CustomBannerText = string.Empty;
                            // With blank fields no banner is shown for this Vin, since the earlier
                            // remote wake alerts were already removed above.
                            alertForVehicle.NotificationType = string.Empty;

                            // We do this because we don't deal with Popup's very well on a background thread.
                            threadHelper.BeginInvoke(() =>
                            {
                                // The enum value is passed straight to the popup, because no alert
                                // is kept to carry a notification type.
                                navigationService.NavigateToPopup<RemoteOpsStatusPopupPageModel>(NotificationTypeEnum.RemoteWakeFailed);
                            });
                        }
                    }
                    break;
                default:
                    // Unsupported states are only logged; the alert still goes back to the caller
                    // with just its Vin set.
                    this.Log().Warn($"The specified RemoteWakeState of '{connectedVehicleData.TcuRemoteWakeState}' is not supported by the ActiveAlertStateService.");
                    break;
            }

            // The alert is returned but not added to ActiveAlerts here, so the caller decides
            // whether to store it.
            return alertForVehicle;
        }

        private void OnNetworkChanged(NetworkChangedMessage msg)
        {
            // Only the new access level from the message is used to update the alert notification
            // text.
            SetActiveAlertNotificationText(msg.NewAccess);
        }
    }
}
