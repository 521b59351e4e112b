/*
 * Keeps the active-alert banner state for connected vehicles: it picks the banner text, flags and
 * tap action from an incoming alert, clears and records dismissed alerts, and resets state for one
 * VIN or for all. It also shows the pending location-alert popup and the EV battery popup, keeps
 * per-VIN ignition security poll providers, and merges geofence location history into tracked
 * alerts. These members share ActiveAlerts, CurrentActiveAlert, SelectedVehicleActiveAlert,
 * dismissedAlerts and lastPendingModalShownForVin. ClearActiveAlertNotification ends by calling
 * the SetActiveAlertNotificationText overload that takes the internet-access state, so clearing a
 * known alert always recomputes the banner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.WorkPoller;
using DalleVik.RemoteOperations.Models;
using RoleService.Contracts;
using Splat;

namespace DalleVik.Portable.Services
{
    public partial class ActiveAlertStateService : BindableBase, IActiveAlertStateService, IConnectedVehicleSummaryDataHandler, IEnableLogger
    {
        /// <summary>
        /// Sets the active alert notification text displayed to the user.
        /// </summary>
        /// <param name="connectedVehicleActiveAlert">Connected vehicle active alert.</param>
        /// <param name="connectedVehicle">The connected vehicle associated with the active alerts.</param>
        protected void SetActiveAlertNotificationText(ConnectedVehicleActiveAlert connectedVehicleActiveAlert, Vehicle connectedVehicle)
        {
            var isActiveAlertChanged = activeAlertEqualityComparer.Equals(CurrentActiveAlert, connectedVehicleActiveAlert);

            // A null alert resets every banner field. The call to ClearActiveAlertNotification
            // with a null alert returns early with wasKnownAlert false, so it removes nothing and
            // does not re-enter banner recomputation.
            if (connectedVehicleActiveAlert == null)
            {
                ClearActiveAlertNotification(null, connectedVehicle);
                CurrentActiveAlert = null;
                ActiveAlertNotificationType = null;
                ActiveAlertNotificationText = string.Empty;
                IsActiveAlertDismissable = false;
                IsActiveAlertTappable = false;
                RaisePropertyChanged(nameof(IsActiveAlertDismissable));
                RaisePropertyChanged(nameof(IsActiveAlertTappable));
                return;
            }

            try
            {
                // CurrentActiveAlert is assigned before parsing. A null or unrecognised
                // NotificationType leaves the type unset, so the custom banner text path applies.
                CurrentActiveAlert = connectedVehicleActiveAlert;
                // Parsing ignores case, so "geofencebreach" and "GeofenceBreach" both map to
                // GeofenceBreach. A string that does not parse leaves the type null, and the else
                // branch further down then handles the alert.
                ActiveAlertNotificationType = Enum.TryParse<NotificationTypeEnum>(connectedVehicleActiveAlert.NotificationType, true, out var parsedNotificationType) ? parsedNotificationType : (NotificationTypeEnum?)null;
                // The dismissal result gates every case except SecuritySettingChangePending. When
                // it is true in the geofence, bump, ignition and EV cases,
                // ActiveAlertNotificationText is not assigned and keeps its previous value.
                var hasAlertBeenDismissed = HasAlertBeenDismissed(connectedVehicleActiveAlert);

                if (ActiveAlertNotificationType.HasValue)
                {
                    switch (ActiveAlertNotificationType)
                    {
                        case NotificationTypeEnum.GeofenceBreach:
                            if (!hasAlertBeenDismissed)
                            {
                                // The banner text is the vehicle name followed by a space and the
                                // resource text. For a vehicle named "Blue Truck", it reads "Blue
                                // Truck " plus NamedVehicleHasMovedBannerText.
                                ActiveAlertNotificationText = connectedVehicle.Name + " " + StringResources.NamedVehicleHasMovedBannerText;
                            }
                            break;

                        case NotificationTypeEnum.BumpAlert:
                            if (!hasAlertBeenDismissed)
                            {
                                ActiveAlertNotificationText = connectedVehicle.Name + " " + StringResources.NamedVehicleHasBeenBumpedBannerText;
                            }
                            break;

                        case NotificationTypeEnum.SecuritySettingChangePending:
                            // This message is shown whether or not the alert was dismissed
                            // earlier.
                            ActiveAlertNotificationText = StringResources.VehicleEnableAlertsBannerText;
                            break;

                        case NotificationTypeEnum.IgnitionSecurityUpdated:

                            // The vehicle's ignition security status must be present. Without it,
                            // the banner text is left unchanged for this alert type.
                            if (!hasAlertBeenDismissed && connectedVehicle?.ConnectedVehicleData?.IgnitionSecurityStatus != null)
                            {
                                VehicleIgnitionSecurityStatus vehicleSecurityStatus = connectedVehicle.ConnectedVehicleData.IgnitionSecurityStatus;

                                var notificationText = string.Empty;

                                // The checks run in order. PendingOn, or a last remote operation
                                // status of exactly "locked" or "unlocked" (case-sensitive),
                                // selects the enable message. If none matches, PendingOff or
                                // "featureDisabled" selects the disable message. If neither branch
                                // matches, the banner becomes empty.
                                if (vehicleSecurityStatus.Status == IgnitionSecurityStatus.PendingOn ||
                                    (vehicleSecurityStatus.LastRemoteOperation?.Status.Equals("locked") ?? false) ||
                                    (vehicleSecurityStatus.LastRemoteOperation?.Status.Equals("unlocked") ?? false))
                                {
                                    notificationText = StringResources.IgnitionSecurityPendingEnableStateMessage;
                                }
                                else if (vehicleSecurityStatus.Status == IgnitionSecurityStatus.PendingOff ||
                                    (vehicleSecurityStatus.LastRemoteOperation?.Status.Equals("featureDisabled") ?? false))
                                {
                                    notificationText = StringResources.IgnitionSecurityPendingDisableStateMessage;
                                }

                                ActiveAlertNotificationText = notificationText;
                            }

                            break;

                        case NotificationTypeEnum.EvLowBattery:
                        case NotificationTypeEnum.EvVeryLowBattery:
                        case NotificationTypeEnum.EvCriticalLowBattery:
                            if (!hasAlertBeenDismissed && connectedVehicle?.ConnectedVehicleData?.Telemetry != null)
                            {
                                // The tap action is attached to the alert object itself, so
                                // tapping any EV battery banner opens the garage home page,
                                // whatever the level.
                                connectedVehicleActiveAlert.OnAlertTappedExecution = async () =>
                                {
                                    await navigationService.NavigateTo<GarageHomePageModel>();
                                };

                                var activeAlertText = StringResources.EVLowBatteryBannerText;
                                var activeAlertNotificationType = NotificationTypeEnum.Unknown;

                                // Only the very-low and critical levels keep a notification type
                                // for the popup. EvLowBattery stays Unknown, so it gets a banner
                                // but no dialog.
                                if (ActiveAlertNotificationType != NotificationTypeEnum.EvLowBattery)
                                {
                                    activeAlertNotificationType = ActiveAlertNotificationType.Value;
                                }

                                // Trace of the three levels: EvLowBattery gives the low banner
                                // text and no popup. EvVeryLowBattery also gives the low banner
                                // text but shows a popup. EvCriticalLowBattery gives the critical
                                // banner text and shows a popup.
                                if (ActiveAlertNotificationType == NotificationTypeEnum.EvCriticalLowBattery)
                                {
                                    activeAlertText = StringResources.EVCriticalLowBatteryBannerText;
                                }

                                ActiveAlertNotificationText = activeAlertText;

                                // Before the popup is shown, the alert is added to dismissedAlerts
                                // and its ExpirationDate is set to now. This makes the popup a
                                // one-time event for that alert instance. The popup task is not
                                // awaited, so this method returns without waiting for the dialog.
                                if (activeAlertNotificationType != NotificationTypeEnum.Unknown)
                                {
                                    dismissedAlerts.Add(connectedVehicleActiveAlert);
                                    connectedVehicleActiveAlert.ExpirationDate = DateTime.UtcNow;
                                    ShowEvBatteryAlertDialog(connectedVehicle, activeAlertNotificationType).Forget();
                                }
                            }
                            break;

                        // This branch covers parsed enum values that have no case of their own.
                        // They show the server's custom banner text unless it is empty or the
                        // alert was dismissed, and an empty banner otherwise.
                        default:
                            if (!string.IsNullOrEmpty(connectedVehicleActiveAlert.CustomBannerText) && !hasAlertBeenDismissed)
                            {
                                ActiveAlertNotificationText = connectedVehicleActiveAlert.CustomBannerText;
                            }
                            else
                            {
                                ActiveAlertNotificationText = string.Empty;
                            }

                            break;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(connectedVehicleActiveAlert.CustomBannerText) && !hasAlertBeenDismissed)
                    {
                        ActiveAlertNotificationText = connectedVehicleActiveAlert.CustomBannerText;
                    }
                    else
                    {
                        ActiveAlertNotificationText = string.Empty;
                    }
                }

                // These two assignments run only when nothing above threw. The finally block still
                // raises both change notifications, so bound views re-read the flags even after a
                // logged failure.
                IsActiveAlertDismissable = connectedVehicleActiveAlert.IsDismissable;
                IsActiveAlertTappable = connectedVehicleActiveAlert.HasTappedExecution;
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to set active alert notification text.");
            }
            finally
            {
                RaisePropertyChanged(nameof(IsActiveAlertDismissable));
                RaisePropertyChanged(nameof(IsActiveAlertTappable));
            }
        }

        /// <summary>
        /// Builds a local alert from a vehicle command. At present only RemoteWake produces one,
        /// and only when the remote-wake feature is enabled. Any other code ends with the banner
        /// state cleared.
        /// </summary>
        protected void SetActiveAlertNotificationText(Vehicle vehicle, VehicleCommandCodes commandCode)
        {
            ConnectedVehicleActiveAlert connectedVehicleActiveAlert = null;

            try
            {
                // Returning here still runs the finally block. With missing connected data, the
                // result is a null CurrentActiveAlert, null banner text, type Unknown, and both
                // flags false.
                if (vehicle.ConnectedVehicleData == null)
                {
                    return;
                }

                if (commandCode == VehicleCommandCodes.RemoteWake && featureService.IsRemoteWakeEnabled())
                {
                    connectedVehicleActiveAlert = CreateAlertForRemoteWake(vehicle.Vin, vehicle.ConnectedVehicleData);
                }

                // The created alert is added to ActiveAlerts only when it has a notification type.
                // Otherwise it is dropped, so the finally block publishes an empty state.
                if (!string.IsNullOrEmpty(connectedVehicleActiveAlert?.NotificationType))
                {
                    ActiveAlerts.Add(connectedVehicleActiveAlert);
                }
                else
                {
                    connectedVehicleActiveAlert = null;
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to set active alert notification text.");
            }
            finally
            {
                // This parse is case-sensitive, unlike the one in the other overload, and it falls
                // back to Unknown instead of null. ActiveAlertNotificationText may become null
                // here rather than an empty string.
                if (!Enum.TryParse<NotificationTypeEnum>(connectedVehicleActiveAlert?.NotificationType, out var notificationType))
                {
                    notificationType = NotificationTypeEnum.Unknown;
                }

                CurrentActiveAlert = connectedVehicleActiveAlert;
                ActiveAlertNotificationText = connectedVehicleActiveAlert?.CustomBannerText;
                ActiveAlertNotificationType = notificationType;
                IsActiveAlertDismissable = connectedVehicleActiveAlert?.IsDismissable ?? false;
                IsActiveAlertTappable = connectedVehicleActiveAlert?.HasTappedExecution ?? false;
            }
        }

        protected void ClearActiveAlertNotification(ConnectedVehicleActiveAlert clearedAlert, Vehicle connectedVehicle = null, bool deleteActiveAlert = false)
        {
            // When no vehicle is passed in, the vehicle is found by VIN among those with location
            // alerts enabled. If none matches, the vehicle stays null, and the vehicle-side
            // removal and the server delete are skipped.
            if (clearedAlert != null && connectedVehicle == null)
            {
                connectedVehicle = ConnectedVehiclesWithLocationAlertsEnabled.FirstOrDefault(a => a.Vin == clearedAlert.Vin);
            }

            var wasKnownAlert = true;

            try
            {
                // Only alerts whose lowercased type is in knownActiveAlertNotificationTypes are
                // processed. For any other alert, or a null one, the method removes nothing, and
                // the finally block skips the pointer resets, events and banner recomputation.
                if (clearedAlert == null || !knownActiveAlertNotificationTypes.Contains(clearedAlert.NotificationType.ToLower()))
                {
                    wasKnownAlert = false;
                    return;
                }

                ActiveAlerts.Remove(clearedAlert);
                if (connectedVehicle?.ConnectedVehicleData?.ActiveAlerts?.Contains(clearedAlert) == true)
                {
                    connectedVehicle.ConnectedVehicleData.ActiveAlerts.Remove(clearedAlert);
                }

                // The pending security-change alert and the three EV battery levels are recorded
                // as dismissed when cleared. Geofence and bump alerts are not recorded here.
                if (clearedAlert.NotificationType.IsEqualTo(NotificationTypeEnum.SecuritySettingChangePending, StringComparison.InvariantCultureIgnoreCase) ||
                    clearedAlert.NotificationType.IsEqualTo(NotificationTypeEnum.EvLowBattery, StringComparison.InvariantCultureIgnoreCase) ||
                    clearedAlert.NotificationType.IsEqualTo(NotificationTypeEnum.EvVeryLowBattery, StringComparison.InvariantCultureIgnoreCase) ||
                    clearedAlert.NotificationType.IsEqualTo(NotificationTypeEnum.EvCriticalLowBattery, StringComparison.InvariantCultureIgnoreCase))
                {
                    dismissedAlerts.Add(clearedAlert);
                }

                // The server-side delete runs only when the caller asks for it, a vehicle is
                // known, and the alert is not a pending security change. The call is queued on a
                // background thread and is not awaited.
                if (deleteActiveAlert
                     && connectedVehicle != null
                     && !clearedAlert.NotificationType.IsEqualTo(NotificationTypeEnum.SecuritySettingChangePending, StringComparison.InvariantCultureIgnoreCase))
                {
                    threadHelper.InvokeOnBackgroundThread(() => connectedVehicleActiveAlertService.DeleteAsync(connectedVehicle, clearedAlert.NotificationType)).Forget();
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "WARN: Failed to clear active alert notification.");
            }
            finally
            {
                if (wasKnownAlert)
                {
                    // Pointers to the cleared alert are dropped by Id match. Clearing the selected
                    // alert also empties the banner text and notifies listeners with a null alert.
                    if (CurrentActiveAlert?.Id == clearedAlert?.Id)
                    {
                        CurrentActiveAlert = null;
                    }

                    if (SelectedVehicleActiveAlert?.Id == clearedAlert?.Id)
                    {
                        SelectedVehicleActiveAlert = null;
                        ActiveAlertNotificationText = string.Empty;

                        OnSelectedVehicleActiveAlertUpdated?.Invoke(this, null);
                    }

                    // Listeners get the updated ActiveAlerts list, and then the banner is
                    // recomputed from the remaining alerts. This still happens if the removal
                    // above threw and was logged.
                    OnActiveAlertsUpdated?.Invoke(this, ActiveAlerts);
                    SetActiveAlertNotificationText(networkConnectivityService.InternetAccess);
                }
            }
        }

        protected async Task ShowPendingOnDialogToConfirmSetting(Vehicle vehicle)
        {
            await threadHelper.InvokeOnMainThreadAsync(async () =>
            {
                // The popup offers two choices. OK keeps the pending setting. The cancel button,
                // labelled with the location alerts text plus "OFF", turns location alerts off.
                var result = await navigationService.NavigateToPopup<RideCommandDefaultPopupPageModel>(
                    new NavigationParameters
                    {
                        { "PageTitle", StringResources.PendingText },
                        { "PageText", StringResources.LocationAlertPendingDescription },
                        { "IconSource", "IconLocationAlertPending.png" },
                        { "ConfirmText",  StringResources.OkButtonText },
                        { "CancelText", StringResources.LocationAlertsText + " " + VehicleSecurityStateValue.Off.ToString().ToUpper() },
                        {
                            "ConfirmCommand", new CommandEx(async () =>
                            {
                                // Confirm raises the applied event with true before closing the
                                // popup. Cancel closes the popup first, then raises false and
                                // applies the Off state. Both paths clear
                                // lastPendingModalShownForVin, so a later success toast will not
                                // try to close a popup that is already gone.
                                OnVehicleSecuritySettingsStatusApplied?.Invoke(this, true);
                                await navigationService.PopPopupAsync();
                                this.lastPendingModalShownForVin = null;
                            })
                        },
                        {
                            "CancelCommand", new CommandEx(async () =>
                            {
                                await navigationService.PopPopupAsync();
                                OnVehicleSecuritySettingsStatusApplied?.Invoke(this, false);
                                await ApplyNewLocationAlertStateValue(vehicle, VehicleSecurityStateValue.Off);
                                this.lastPendingModalShownForVin = null;
                            })
                        }
                    });

                if (result.PageInstanceId.HasValue)
                {
                    // The VIN and popup instance id are stored so that
                    // ShowToastForPendingSecurityChange can close this exact popup once the
                    // setting reports success.
                    this.lastPendingModalShownForVin = new Tuple<string, Guid>(vehicle.Vin, result.PageInstanceId.Value);
                }

            });
        }
        protected async Task ShowEvBatteryAlertDialog(Vehicle vehicle, NotificationTypeEnum notificationType)
        {
            // A null vehicle or an Unknown type shows nothing. From the EV banner logic this
            // method receives only EvVeryLowBattery or EvCriticalLowBattery.
            if (vehicle == null || notificationType == NotificationTypeEnum.Unknown)
            {
                return;
            }

            await threadHelper.InvokeOnMainThreadAsync(async () =>
            {
                var goToGarageCommand = new CommandEx(async () =>
                {
                    await navigationService.NavigateTo<GarageHomePageModel>();
                });

                // The popup has a single OK button, marked as the last button, and it navigates to
                // the garage home page rather than just closing.
                var buttonAction = new NavigationParameters
                {
                    { "Text", StringResources.OkButtonText },
                    {"Command",  goToGarageCommand},
                    {"IsLastButton", true },
                    {"TextColor", ColorPalette.PrimaryAppColor },
                    {"FontSize", FontHelper.BodyText },
                };
                var buttonActions = new List<NavigationParameters>() { buttonAction };

                // Only EvLowBattery selects the low-battery image and texts. Every other type,
                // including EvCriticalLowBattery, gets the very-low versions.
                var backgroundImage = (notificationType == NotificationTypeEnum.EvLowBattery) ? StringResources.LowBatteryPopupIconImage : StringResources.VeryLowBatteryPopupIconImage;
                var pageStatusText = (notificationType == NotificationTypeEnum.EvLowBattery) ? StringResources.EVLowBatteryBannerText : StringResources.EVVeryLowBatteryBannerText;
                var pageSubText = (notificationType == NotificationTypeEnum.EvLowBattery) ? StringResources.EVLowBatteryPopupBodyText : StringResources.EVVeryLowBatteryPopupBodyText;
                // The vehicle label is the model year and name joined by a space. For example, a
                // ModelYear of 2022 and a Name of "Truck" give "2022 Truck".
                var vehicleName = vehicle.ModelYear + " " + vehicle.Name;

                var navigationParameter = new NavigationParameters {
                    {NavParamKeys.ImageUrl, backgroundImage},
                    {NavParamKeys.StatusText, pageStatusText},
                    {NavParamKeys.SubText, pageSubText},
                    {NavParamKeys.VehicleName, vehicleName},
                    {NavParamKeys.ActionButtons, buttonActions}
                };

                await navigationService.NavigateToPopup<EVBatteryPopupPageModel>(navigationParameter);

            });
        }
        protected async Task<VehicleSecuritySettings> GetSecuritySettingsForGarageMember(IGarageable garageMember, VehiclePolicyContract vehiclePolicy = null)
        {
            // The result comes entirely from the security settings service's update-and-get call
            // for this garage member.
            var vehicleSecuritySettings = await connectedVehicleSecuritySettingsService.UpdateAndGetAsync(garageMember);

            return vehicleSecuritySettings;
        }

        protected bool IsVehicleProcessingSecuritySettingChange(string vin)
        {
            var isVehileProcessingSecuritySettingChange = false;

            // A null or empty VIN always yields false. Otherwise the result is membership in
            // vehiclesProcessingSecuritySettingChange.
            if (!string.IsNullOrEmpty(vin) && vehiclesProcessingSecuritySettingChange.Contains(vin))
            {
                isVehileProcessingSecuritySettingChange = true;
            }

            return isVehileProcessingSecuritySettingChange;
        }

        protected WorkPollScaledProvider FindIgnitionSecurityScaledProvider(string vin)
        {
            WorkPollScaledProvider ignitionSecurityScaledProvider = null;
            // The result is null for an empty VIN or a VIN with no registered provider, so callers
            // must null-check it.
            if (!string.IsNullOrEmpty(vin) && ignitionSecurityScaledProviders.ContainsKey(vin))
            {
                ignitionSecurityScaledProvider = ignitionSecurityScaledProviders[vin];
            }
            return ignitionSecurityScaledProvider;
        }

        protected async Task ClearExpiredScaledProviders()
        {
            var expiredIgnitionSecurity = new List<string>();
            // Expired VINs are collected first and removed in a second loop. Removing entries from
            // the dictionary while enumerating it would throw. Each expiry check is awaited in
            // turn, one provider at a time.
            foreach (var scaledProvider in ignitionSecurityScaledProviders)
            {
                if ((await scaledProvider.Value.HasExpired()))
                {
                    expiredIgnitionSecurity.Add(scaledProvider.Key);
                }
            }
            foreach (var expiredVin in expiredIgnitionSecurity)
            {
                ignitionSecurityScaledProviders.Remove(expiredVin);
            }
        }

        protected void ResetAllAlertData(string vin = "")
        {
            try
            {
                // An empty or null VIN, which is the default, resets all alert state, including
                // IsStatusFromPending and the location-alert vehicle list. A VIN clears only that
                // vehicle's current, selected and listed alerts, matched case-insensitively.
                if (string.IsNullOrEmpty(vin))
                {
                    // state
                    ConnectedVehiclesWithLocationAlertsEnabled.Clear();

                    // active alerts
                    ActiveAlerts.Clear();
                    CurrentActiveAlert = null;

                    // handle selected garage member
                    SelectedVehicleActiveAlert = null;
                    ActiveAlertNotificationType = null;
                    ActiveAlertNotificationText = string.Empty;
                    IsActiveAlertDismissable = false;
                    IsActiveAlertTappable = false;
                    IsStatusFromPending = false;
                }
                else
                {
                    // active alerts
                    if (CurrentActiveAlert?.Vin.Equals(vin, StringComparison.InvariantCultureIgnoreCase) ?? false)
                    {
                        CurrentActiveAlert = null;
                        ActiveAlertNotificationType = null;
                        ActiveAlertNotificationText = string.Empty;
                        IsActiveAlertDismissable = false;
                        IsActiveAlertTappable = false;
                    }

                    // handle selected garage member
                    if (SelectedVehicleActiveAlert?.Vin.Equals(vin, StringComparison.InvariantCultureIgnoreCase) ?? false)
                    {
                        SelectedVehicleActiveAlert = null;
                    }

                    ActiveAlerts.Remove(a => a.Vin.Equals(vin, StringComparison.InvariantCultureIgnoreCase));
                }
            }
            finally
            {
                // The finally block raises these notifications and the selected-alert event even
                // if a step above throws. There is no catch, so the exception still reaches the
                // caller. After a full reset, the event carries null.
                RaisePropertyChanged(nameof(ConnectedVehiclesWithLocationAlertsEnabled));
                RaisePropertyChanged(nameof(ActiveAlerts));
                RaisePropertyChanged(nameof(AreLocationAlertsSupported));

                OnSelectedVehicleActiveAlertUpdated?.Invoke(this, SelectedVehicleActiveAlert);
            }
        }

        protected IEnumerable<ConnectedVehicleActiveAlert> GetOtherVehiclesWithActiveAlerts()
        {
            // Only geofence-breach and bump alerts count. Matching on the type string ignores
            // case.
            var eligibleAlertTypes = ActiveAlerts.Where(c =>
                                    c.NotificationType.IsEqualTo(NotificationTypeEnum.GeofenceBreach, StringComparison.InvariantCultureIgnoreCase) ||
                                    c.NotificationType.IsEqualTo(NotificationTypeEnum.BumpAlert, StringComparison.InvariantCultureIgnoreCase));

            var omitVehicleVins = new List<string>();

            // Only a selected Vehicle's VIN is excluded. If the selected garage member is not a
            // Vehicle, alerts from every vehicle are returned.
            if (selectedGarageMember is Vehicle selectedVehicle)
            {
                omitVehicleVins.Add(selectedVehicle.Vin);
            }

            // The query is deferred, so it reads ActiveAlerts at enumeration time, not when this
            // method returns.
            return eligibleAlertTypes.Where(a => !(omitVehicleVins.Contains(a.Vin, StringComparer.InvariantCultureIgnoreCase)));
        }

        /// <summary>
        /// Requires vehicle.ConnectedVehicleData and incomingActiveAlerts to be non-null. Only the
        /// first incoming alert is considered, and only if it is a geofence breach. It returns true
        /// only when that alert was not already tracked and was inserted.
        /// </summary>
        protected bool AddAlertLocationsToVehicle(Vehicle vehicle, Models.ConnectedVehicle.VehicleSummary.ConnectedVehicleSummary vehicleSummary, List<ConnectedVehicleActiveAlert> incomingActiveAlerts)
        {
            var hasNewAlertWithNoCurrentAlert = false;

            var currentActiveAlerts = vehicle.ConnectedVehicleData.ActiveAlerts;
            var highestAlert = incomingActiveAlerts.FirstOrDefault();

            if (highestAlert?.NotificationType.IsEqualTo(NotificationTypeEnum.GeofenceBreach, StringComparison.InvariantCultureIgnoreCase) == true)
            {
                // 1. Checks for GeofenceBreach and update data with their latest locations.
                if (vehicleSummary.VehicleLocationHistory.Any())
                {
                    highestAlert.Locations.ReplaceAndPreserveEqualItems(vehicleSummary.VehicleLocationHistory, locationComparer, null, (location) => true, locationFindIndexForInsert);
                }

                // 2. If alert already tracked find it and update the latest geo locations.
                var currentSameAlert = currentActiveAlerts.FirstOrDefault(a => a.NotificationType.Equals(highestAlert.NotificationType) &&
                                                          a.CreationDate.Equals(highestAlert.CreationDate));

                // 3. If alert is not found add it to the collection as most recent and notify active alert drawer state has new data.
                if (currentSameAlert != null)
                {
                    currentSameAlert.Locations.ReplaceAndPreserveEqualItems(highestAlert.Locations, locationComparer, null, (location) => true, locationFindIndexForInsert);
                }
                else
                {
                    // Inserting at index 0 keeps the newest untracked breach at the front of the
                    // vehicle's alert list.
                    currentActiveAlerts.Insert(0, highestAlert);
                    hasNewAlertWithNoCurrentAlert = true;
                }
            }

            return hasNewAlertWithNoCurrentAlert;
        }

        protected string GetVehicleSecuritySettingStatus(Vehicle vehicle)
        {
            var securitySettings = vehicle?.ConnectedVehicleData?.SecuritySettings;

            if (securitySettings == null)
            {
                return string.Empty;
            }
            else
            {
                // The status key is the location alert state and the status joined by a dot. For
                // example, a state of On with a status of Pending gives "On.Pending". Without
                // security settings, the key is an empty string.
                return securitySettings.LocationAlertState + "." + securitySettings.Status;
            }
        }

        protected void ShowToastForPendingSecurityChange(VehicleSecuritySettings securitySettings)
        {
            // Handle no security setting data and no longer authenticated
            if (securitySettings == null || authStateService.CurrentState != AuthenticationState.Authenticated)
            {
                return;
            }

            // VINs are compared case-insensitively against the selected vehicle. Updates for any
            // other vehicle, or an empty status, do nothing.
            var isSelectedVehicle = (selectedGarageMember as Vehicle)?.Vin.Equals(securitySettings.Vin, StringComparison.InvariantCultureIgnoreCase) == true;
            var securitySettingStatus = securitySettings?.Status;
            var isLocationAlertsEnabled = securitySettings?.IsLocationAlertsEnabled ?? false;

            if (isSelectedVehicle && !string.IsNullOrEmpty(securitySettingStatus))
            {
                threadHelper.BeginInvoke(() =>
                {
                    // A Pending status only raises the flag, and the toast waits for a later call.
                    // Trace: a first call with "Pending" sets IsStatusFromPending. A second call
                    // with "Success" and alerts enabled then shows the toast and clears the flag.
                    // A "Success" with no Pending before it shows nothing.
                    if (securitySettingStatus.IsEqualTo(VehicleSecurityStatusValue.Pending, StringComparison.InvariantCultureIgnoreCase))
                    {
                        IsStatusFromPending = true;
                    }

                    if (IsStatusFromPending &&
                        isLocationAlertsEnabled &&
                        !string.IsNullOrEmpty(securitySettingStatus) &&
                        securitySettingStatus.IsEqualTo(VehicleSecurityStatusValue.Success, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The pending popup is closed only if it was opened for this same VIN and
                        // is still showing. The pop is not awaited before the event and the toast.
                        if (this.lastPendingModalShownForVin?.Item1 == securitySettings.Vin && this.navigationService.IsShowingPopup(this.lastPendingModalShownForVin.Item2))
                        {
                            this.navigationService.PopPopupAsync();
                            this.lastPendingModalShownForVin = null;
                        }

                        OnVehicleSecuritySettingsStatusApplied?.Invoke(this, true);
                        IsStatusFromPending = false;
                        dialogService.Toast(new ToastConfig(StringResources.LocationAlertOnText)
                        {
                            Position = ToastPosition.Top
                        });

                        // Remove preferences for multiple users will delete the data for those other users.
                        xamarinEssentialsService.PreferencesRemove(securitySettings.Vin);
                    }
                });
            }
        }
    }
}
