namespace DalleVik.Portable.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Exceptions;
    using Extensions;
    using Models;
    using Models.ConnectedVehicle.VehicleSecurity;

    using Splat;

    using Vehicle = Models.Vehicle;

    /// <summary>
    /// Active alert activity that is highly specific to individual status management of those alerts.
    /// Can be used to turn on or off alerts or behaviors related to alerts.  For instance, if connected alerts
    /// are active, active alerts will be polled and updated and the map will relay this state.
    /// </summary>
    public partial class ActiveAlertStateService : BindableBase, IActiveAlertStateService, IConnectedVehicleSummaryDataHandler, IEnableLogger
    {
        private async Task GetConnectedVehiclesWithLocationAlertsEnabled()
        {
            var result = this.featureService.IsLocationAlertsEnabled();

            // NOTE: This method can get hit in rapid succession so we'll want to avoid it running twice at the same time.
            if (result == false)
            {
                // GetConnectedVehiclesWithLocationAlertsEnabled Feature Flag is Disabled. 
                return;
            }

            var mutexWasAcquired = false;

            try
            {
                // WaitAsync reports whether the lock was taken. Only that result allows the
                // release in the finally block, so a failed wait never releases a lock held by
                // another caller.
                mutexWasAcquired = await this.connectedVehiclesMutex.WaitAsync();

                // Assign vehicles to the collection that are eligible for display in the notification list
                this.ConnectedVehiclesWithLocationAlertsEnabled.Clear();

                var connectedEligibleVehicles = this.garageService.SkuGarageMembers
                    .OfType<Vehicle>()
                    .Where(a => a.ConnectedDataProperties != null)
                    .ToList();

                foreach (var vehicle in connectedEligibleVehicles)
                {
                    // Missing security settings count as location alerts off.
                    var locationAlertsEnabled = vehicle.ConnectedVehicleData.SecuritySettings?.IsLocationAlertsEnabled ?? false;
                    var isVehicleSecurityAvailable =
                        vehicle.ConnectedVehicleData.IgnitionSecurityStatus?.Summary?.IsIgnitionSecurityAvailable == true;

                    var securityWriteRestrictions =
                        vehicle.ConnectedVehicleData.SecuritySettings?.HasPendingSettingChange ?? false;
                    // Defaults to true, so the subscription only gates eligibility when the
                    // RideCommand Plus subscriptions feature is on.
                    var hasValidSubscription = true;

                    if (this.featureService.IsRideCommandPlusSubscriptionsEnabled())
                    {
                        hasValidSubscription = vehicle.ConnectedVehicleData?.HasValidRideCommandPlusSubscription ?? false;
                    }

                    // A vehicle with a pending setting change or with ignition security available
                    // stays listed even while location alerts read as off. This keeps it visible
                    // during a change in progress.
                    if ((vehicle.IsConnectedEligible == true) &&
                        hasValidSubscription && (locationAlertsEnabled || securityWriteRestrictions || isVehicleSecurityAvailable))
                    {
                        this.ConnectedVehiclesWithLocationAlertsEnabled.Add(vehicle);
                    }
                }

                // NOTE: If this is our first attempt, we have no eligible vehicles to monitor and we do however
                //       have vehicles, then we need to fallback to the selected vehicle to act as a fallback.
                if ((this.hasInitialized == false) &&

                    // Do have any eligible vehicles?
                    (this.ConnectedVehiclesWithLocationAlertsEnabled.Any() == false) &&

                    // Have any connected vehicles?
                    connectedEligibleVehicles.Any())
                {
                    var selectedVehicle = this.garageService.SelectedGarageMember as Vehicle;

                    if (selectedVehicle?.ConnectedDataProperties != null)
                    {
                        this.ConnectedVehiclesWithLocationAlertsEnabled.Add(selectedVehicle);
                    }
                }

                // Raised after the list has been rebuilt so dependent bindings see the new
                // membership.
                this.RaisePropertyChanged("AreLocationAlertsSupported");
            }
            catch (SafeMutexDeadlockException smde)
            {
                Console.WriteLine($"[SafeMutex] Deadlock encountered retrieving connected vehicles with location alerts enabled; exiting.  {smde}");
            }
            finally
            {
                // This runs even when the lock was not acquired or a deadlock was caught. The
                // selected-vehicle fallback is therefore tried only on the very first call,
                // whether or not that call succeeded.
                this.hasInitialized = true;

                // Release the lock!
                if (mutexWasAcquired)
                {
                    this.connectedVehiclesMutex.Release();
                }
            }
        }

        #region Security Management

        private async Task QueueWatchForVehicleSettingsChange(Vehicle vehicle)
        {
            // Ensures the later assignment of SecuritySettings has an object to write into.
            if (vehicle.ConnectedVehicleData == null)
            {
                vehicle.ConnectedVehicleData = new ConnectedVehicleData();
            }

            var mutexAquired = false;
            var queueRetry = false;

            try
            {
                mutexAquired = await this.settingsChangeMutex.WaitAsync();

                var status = await this.GetSecuritySettingsForGarageMember(vehicle);

                var configurationStatus = status?.Status.ToString();
                var alertSetting = status?.LocationAlertState.ToString();

                // The status is stored and the success event raised either on success or once the
                // alert state has resolved to Off, even if the status itself is not Success.
                if (configurationStatus.IsEqualTo(VehicleSecurityStatusValue.Success, StringComparison.InvariantCultureIgnoreCase) ||
                    alertSetting.IsEqualTo(VehicleSecurityStateValue.Off, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Successful results or we've resolved to the `Off` setting
                    vehicle.ConnectedVehicleData.SecuritySettings = status;
                    this.OnVehicleSecuritySettingsStatusApplied?.Invoke(this, true);
                }
                else if (configurationStatus.IsEqualTo(VehicleSecurityStatusValue.Success, StringComparison.InvariantCultureIgnoreCase) == false &&
                    alertSetting.IsEqualTo(VehicleSecurityStateValue.On, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Settings aren't resolved back to their default -- we need to retry.
                    queueRetry = true;
                }
            }
            catch (Exception e)
            {
                this.Log().Error(e, "Failed to execute vehicle security settings queued task.");
            }
            finally
            {
                // Runs on every outcome, including exceptions, so the VIN is never left marked as
                // processing or excluded from summary data.
                this.vehiclesProcessingSecuritySettingChange.Remove(vehicle.Vin);
                this.connectedVehicleSecuritySettingsService.RemoveVehicleFromIgnoreSummaryData(vehicle.Vin);

                if (mutexAquired)
                {
                    // The lock is released before the retry is scheduled. The delayed check itself
                    // never takes this lock.
                    this.settingsChangeMutex.Release();
                }

                if (queueRetry)
                {
                    // Only one delayed re-check is made. If the change is still pending after 8
                    // seconds it shows the dialog and does not queue again.
                    var timeInterval = TimeSpan.FromSeconds(8);

                    this.threadHelper
                        .DelayAsync(
                            timeInterval,
                            async () =>
                            {
                                var status = await this.GetSecuritySettingsForGarageMember(vehicle);

                                if (status.HasPendingSettingChange)
                                {
                                    // Since we know we have a pending change, but there are no device results, we have to show the `Pending On` dialog
                                    await this.ShowPendingOnDialogToConfirmSetting(vehicle);
                                }
                            })
                        .Forget();
                }
                else
                {
                    // Also reached after an exception, so active alerts and the toggle state
                    // refresh even when the settings fetch failed.
                    this.GetActiveAlertsForConnectedVehicles().Forget();
                    this.RaisePropertyChanged("IsAlertToggleEnabled");
                }
            }
        }

        private async void OnGarageServiceMemberChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.selectedGarageMember is Vehicle member)
            {
                if (e.PropertyName == nameof(Vehicle.Locations))
                {
                    // Location updates are applied only to the alert belonging to the same
                    // vehicle.
                    if (this.SelectedVehicleActiveAlert == null || this.SelectedVehicleActiveAlert.Vin != member.Vin)
                    {
                        return;
                    }

                    var locations = member.ConnectedVehicleData?.Locations?.ToList();
                    if (locations == null)
                    {
                        return;
                    }

                    foreach (var vehicleLocation in locations)
                    {
                        // Existing locations are never removed or replaced. Only entries the
                        // comparer sees as new are appended.
                        var location = this.SelectedVehicleActiveAlert.Locations.FirstOrDefault(a => this.locationComparer.Equals(a, vehicleLocation));
                        if (location == null)
                        {
                            // No Dups in notification Stack
                            this.SelectedVehicleActiveAlert.Locations.Add(vehicleLocation);
                        }
                    }
                }
                else if (e.PropertyName == nameof(Vehicle.Address))
                {
                    if (this.SelectedVehicleActiveAlert == null || this.SelectedVehicleActiveAlert.Vin != member.Vin)
                    {
                        return;
                    }
                    this.SelectedVehicleActiveAlert.LastKnownAddress = member.ConnectedVehicleData?.Address;
                    // Raised on the alert itself so bindings to SelectedVehicleActiveAlert re-read
                    // the address.
                    this.RaisePropertyChanged(nameof(this.SelectedVehicleActiveAlert));
                }
                else if (e.PropertyName == nameof(Vehicle.SecuritySettings))
                {
                    // NOTE: We don't really have speciality monitoring for security settings so we need to compare values to see
                    //       if the active alerts need to be refreshed.
                    var currentSecuritySettingsValue = this.GetVehicleSecuritySettingStatus(member);
                    // Refetching only when the location alert value actually changes keeps
                    // repeated SecuritySettings notifications from triggering redundant alert
                    // loads.
                    if (currentSecuritySettingsValue == this.lastSecuritySettingsLocationAlertsValue)
                    {
                        return;
                    }

                    this.lastSecuritySettingsLocationAlertsValue = currentSecuritySettingsValue;

                    await this.GetActiveAlertsForConnectedVehicles();
                }
                else if (e.PropertyName == nameof(Vehicle.IgnitionSecurityStatus) && this.featureService.IsIgnitionSecurityEnabled())
                {
                    if (!this.IsIgnitionSecurityScaleProviderRegistered)
                    {
                        // The flag is set without awaiting registration, so later events never
                        // start a second registration even while the first is still running.
                        this.RegisterIgnitionSecurityScaledProvider(member).Forget();
                        this.IsIgnitionSecurityScaleProviderRegistered = true;
                    }

                    var ignitionSecurityStatus = member.ConnectedVehicleData?.IgnitionSecurityStatus;

                    // The pending ignition popup is closed only once the status has settled to On
                    // or Off and that specific popup is the one showing.
                    if (ignitionSecurityStatus != null &&
                        (ignitionSecurityStatus.Status == IgnitionSecurityStatus.On ||
                         ignitionSecurityStatus.Status == IgnitionSecurityStatus.Off)
                        && this.navigationService.IsShowingPopup(this.ignitionSecurityPendingModalPageInstanceId))
                    {
                        await this.navigationService.PopPopupAsync();
                    }
                }
                else if (e.PropertyName == nameof(Vehicle.TcuRemoteWakeState) && this.featureService.IsRemoteWakeEnabled())
                {
                    this.SetActiveAlertNotificationText(member,
                        RemoteOperations.Models.VehicleCommandCodes.RemoteWakeup);
                }
            }
        }

        #endregion
    }
}
