/*
 * Keeps each vehicle's security settings in the locally stored vehicle record, in step with the
 * connected-vehicle API and with summary data applied from outside. Reads come from the stored
 * vehicle. UpdateAndGetAsync fetches through the client, sets the location-alert permission flag
 * from the roles service, upserts the vehicle and publishes VehicleSecuritySettingsUpdatedMessage.
 * VINs in VehiclesPendingSettingsUpdate mark settings that are waiting on an update. While a VIN
 * is listed, PutAsync returns false, UpdateAndGetAsync returns the stored settings if they exist,
 * and summary data for that VIN is dropped. vehicleSettingsMutex keeps puts apart from taking
 * snapshots of the pending list, and ignoredVehiclesMutex guards adding and removing VINs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSummary;
using DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.VehicleSecurity;
using DalleVik.Portable.Services.ConnectedVehicle;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable.Services.ConnectedVehicle
{
    /// <summary>
    /// Service for interacting with Connected Vehicle Security Settings.
    /// </summary>
    public class ConnectedVehicleSecuritySettingsService : IConnectedVehicleSecuritySettingsService, IConnectedVehicleSummaryDataHandler, IEnableLogger
    {
        /// <summary>
        /// Collection of VIN numbers that have a pending settings update.
        /// </summary>
        public ObservableCollection<string> VehiclesPendingSettingsUpdate { get; protected set; } = new();

        /// <summary>
        /// Thread safe lock for vehicle settings changes.
        /// </summary>
        private SafeMutex vehicleSettingsMutex = new();

        /// <summary>
        /// Thread safe lock for ignore vehicle list.
        /// </summary>
        private SafeMutex ignoredVehiclesMutex = new();

        /// <summary>
        /// Reference to the feature service.
        /// </summary>
        private readonly IFeatureService featureService;

        /// <summary>
        /// Reference to the role service.
        /// </summary>
        private readonly IRolesService rolesService;

        /// <summary>
        /// Reference to the Connected Vehicle security service.
        /// </summary>
        private readonly IConnectedVehicleSecuritySettingsClient connectedVehicleSecuritySettingsClient;

        /// <summary>
        /// Reference to the vehicle repository.
        /// </summary>
        private readonly IRepository<Vehicle> vehicleRepository;

        /// <summary>
        /// Reference to Auth State Service.
        /// </summary>
        private readonly IAuthStateService authStateService;

        /// <summary>
        /// Reference to thread invocation helper.
        /// </summary>
        private readonly IThreadInvocationHelper threadHelper;

        /// <summary>
        /// Reference to messenger service.
        /// </summary>
        private readonly IEventHub eventHub;

        /// <summary>
        /// Flag to indicate if the client is to debug fake data info.
        /// </summary>
        private bool showDebugInfo = false;

        /// <summary>
        /// Execution order for handling summary data. Lower value = higher priority.
        /// </summary>
        public int ConnectedVehicleSummaryDataOrderOfOperations => 1;

        public ConnectedVehicleSecuritySettingsService(
            IFeatureService featureService,
            IRolesService rolesService,
            IConnectedVehicleSecuritySettingsClient connectedVehicleSecuritySettingsClient,
            IRepository<Vehicle> vehicleRepository,
            IAuthStateService authStateService,
            IThreadInvocationHelper threadHelper,
            IEventHub eventHub)
        {
            this.featureService = featureService;
            this.rolesService = rolesService;
            this.connectedVehicleSecuritySettingsClient = connectedVehicleSecuritySettingsClient;
            this.vehicleRepository = vehicleRepository;
            this.authStateService = authStateService;
            this.threadHelper = threadHelper;
            this.eventHub = eventHub;
        }

        /// <summary>
        /// Get the vehicle security settings by Vehicle Guid.
        /// </summary>
        public async Task<VehicleSecuritySettings> GetAsync(Guid vehicleGuid)
        {
            // Any failure is logged and gives null rather than an exception. This includes a
            // lookup that returns no vehicle, which throws inside the Vehicle overload.
            var result = default(VehicleSecuritySettings);

            try
            {
                var vehicle = await GetVehicleAsync(vehicleGuid);
                result = await GetAsync(vehicle);
            }
            catch (Exception e)
            {
                this.Log().Warn($"Failed to retrieve vehicle '{vehicleGuid}'.  {e.Message}");
            }

            return result;
        }

        /// <inheritdoc/>
        public Task<VehicleSecuritySettings> GetAsync(Vehicle vehicle)
        {
            // Reads only the locally stored vehicle and makes no API call. A vehicle without
            // ConnectedVehicleData throws here.
            return Task.FromResult(vehicle.ConnectedVehicleData.SecuritySettings);
        }

        /// <inheritdoc/>
        public async Task<VehicleSecuritySettings> UpdateAndGetAsync(Guid vehicleGuid, bool includeDeleted = false)
        {
            var result = default(VehicleSecuritySettings);

            try
            {
                var vehicle = await GetVehicleAsync(vehicleGuid);
                result = await UpdateAndGetAsync(vehicle);
            }
            catch (Exception e)
            {
                this.Log().Warn($"Failed to update and retrieve vehicle '{vehicleGuid}'.  {e.Message}");
            }

            return result;
        }

        /// <inheritdoc/>
        public async Task<VehicleSecuritySettings> UpdateAndGetAsync(Vehicle vehicle, bool includeDeleted = false)
        {
            VehicleSecuritySettings securitySettings = null;

            try
            {
                // IsConnectedEquipment is compared with true, so both false and null return null
                // without a request.
                if (vehicle.IsConnectedEquipment != true)
                {
                    return null;
                }

                // While an update is pending, the stored settings are returned, so the API value
                // does not replace a change that is still being applied.
                if (vehicle.ConnectedVehicleData?.SecuritySettings != null &&
                    this.DoesVehicleHavePendingUpdate(vehicle))
                {
                    return vehicle.ConnectedVehicleData.SecuritySettings;
                }

                securitySettings = await this.connectedVehicleSecuritySettingsClient.Get(vehicle.Vin);

                if (securitySettings != null)
                {
                    var hasLocationAlertPermissions = false;
                    // With a vehicle policy, "manage_vehicle_security" is checked against that
                    // policy. Without one, it is checked by vehicle and rider id, and the rider id
                    // is null when no user is authenticated.
                    var vehiclePolicy = await this.rolesService.GetVehiclePolicy(vehicle);

                    if (vehiclePolicy is not null)
                    {
                        hasLocationAlertPermissions =
                            await this.rolesService.HasPermissionAsync("manage_vehicle_security", vehiclePolicy);
                    }
                    else
                    {
                        var riderId = this.authStateService.CurrentAuthenticatedUser?.Profile?.RiderId;
                        hasLocationAlertPermissions =
                            await this.rolesService.HasPermissionAsync(vehicle, riderId, "manage_vehicle_security");
                    }

                    securitySettings.HasLocationAlertPermissions = hasLocationAlertPermissions;

                    // The container is created when missing, so the fetched settings can be stored
                    // on a vehicle that has never had connected data.
                    if (vehicle.ConnectedVehicleData == null)
                    {
                        vehicle.ConnectedVehicleData = new ConnectedVehicleData();
                    }
                    
                    vehicle.ConnectedVehicleData.SecuritySettings = securitySettings;
                    // setLastModifiedDate is false, so storing data fetched from the API does not
                    // change the vehicle's last-modified date.
                    await this.vehicleRepository.Upsert(vehicle, setLastModifiedDate: false);
                    eventHub.Publish(new VehicleSecuritySettingsUpdatedMessage(vehicle));
                }
            }
            catch (Exception e)
            {
                // securitySettings is set as soon as the fetch returns. If the permission check,
                // upsert or publish then throws, the fetched settings are still returned after
                // this warning.
                this.Log().Warn($"Failed to update and retrieve vin '{vehicle.Vin}'.  {e.Message}");
            }

            return securitySettings;
        }

        /// <inheritdoc/>
        public Task<VehicleSecuritySettings> UpdateAndGetAsync(IGarageable garageable, bool includeDeleted = false)
        {
            // Any garageable that is not a Vehicle gives null without doing any work.
            return garageable is Vehicle vehicle
                ? this.UpdateAndGetAsync(vehicle, includeDeleted)
                : Task.FromResult((VehicleSecuritySettings)null);
        }

        /// <summary>
        /// Put the vehicle security settings by Vehicle Guid.
        /// </summary>
        public async Task<bool> PutAsync(Guid vehicleGuid, VehicleSecuritySettings securitySettings)
        {
            // Returns false only when the vehicle lookup or the inner put throws. The boolean
            // returned by the inner put is not used.
            try
            {
                var vehicle = await GetVehicleAsync(vehicleGuid);
                await PutAsync(vehicle, securitySettings);
                return true;
            }
            catch (Exception e)
            {
                this.Log().Warn($"Failed to put vehicle '{vehicleGuid}'.  {e.Message}");
                return false;
            }
        }

        /// <inheritdoc/>
        public async Task<bool> PutAsync(Vehicle vehicle, VehicleSecuritySettings securitySettings)
        {
            var isLocked = false;

            try
            {
                // WaitAsync reports whether the lock was taken, and the finally block releases it
                // only in that case.
                isLocked = await this.vehicleSettingsMutex.WaitAsync();

                // Checks the pending list only after the lock is held.
                if (this.DoesVehicleHavePendingUpdate(vehicle))
                {
                    // Exit early while an update is pending; the result will update via the API later.
                    return false;
                }

                // The local record is changed, stored and announced before the API call. If the
                // API put throws, the new settings stay stored locally, the error is logged and
                // false is returned.
                vehicle.ConnectedVehicleData.SecuritySettings = securitySettings;
                await this.vehicleRepository.Upsert(vehicle, setLastModifiedDate: false);
                eventHub.Publish(new VehicleSecuritySettingsUpdatedMessage(vehicle));
                
                await this.connectedVehicleSecuritySettingsClient.Put(
                    new VehicleSecuritySettingsDto(securitySettings, vehicle.Vin));
                return true;
            }
            catch (SafeMutexDeadlockException deadlockException )
            {
                // A deadlock reported by SafeMutex is logged only at debug level, and the put
                // returns false.
                this.Log().Debug(deadlockException,
                    "[SafeMutex] Deadlock encountered during Put of vehicle settings - this occurs during the wait time for the remote toggle. This update will be ignored.");
            }
            catch (Exception e)
            {
                this.Log().Warn($"Failed to put vehicle '{vehicle.Vin}'.  {e.Message}");
            }
            finally
            {
                if (isLocked)
                {
                    this.vehicleSettingsMutex.Release();
                }
            }

            return false;
        }

        /// <inheritdoc/>
        public Task<bool> PutAsync(IGarageable garageable, VehicleSecuritySettings securitySettings)
        {
            return garageable is Vehicle vehicle
                ? this.PutAsync(vehicle, securitySettings)
                : Task.FromResult(false);
        }

        /// <inheritdoc/>
        public async Task ApplyConnectedVehicleSummaryData(
            IEnumerable<ConnectedVehicleSummaryRequest> vehicleSummaryRequests,
            IEnumerable<ConnectedVehicleSummary> vehicleSummaries)
        {
            // Lock since we don't want the below call executing while we're wanting to put and applying new summary data.
            var isLocked = false;

            // The lock is held only while the pending list is copied and is released before the
            // loop. The loop then checks VINs against that snapshot, not against the live
            // collection.
            var vehiclesPendingUpdates = new List<string>();
            
            try
            {
                // The result of WaitAsync is not read here; isLocked becomes true once the await
                // completes without throwing.
                await this.vehicleSettingsMutex.WaitAsync();

                isLocked = true;
                vehiclesPendingUpdates = VehiclesPendingSettingsUpdate.ToList();
            }
            catch (SafeMutexDeadlockException deadlockException )
            {
                // After a deadlock the summaries are not applied.
                this.Log().Debug(deadlockException,
                    "[SafeMutex] Deadlock encountered applying new summary data - this occurs during the wait time for the remote toggle. This update will be ignored.");
                return;
            }
            finally
            {
                if (isLocked)
                {
                    this.vehicleSettingsMutex.Release();
                }
            }

            // A request is skipped when it has no vehicle, when it asks not to get security
            // settings, or when no summary has its VIN.
            foreach (var summaryRequest in vehicleSummaryRequests)
            {
                if (summaryRequest.Vehicle == null)
                {
                    continue;
                }

                if (summaryRequest.GetLocationSecuritySettings == false)
                {
                    continue;
                }

                // VINs are compared exactly here, and the first summary with that VIN is used. The
                // pending check later ignores case.
                var vehicleSummary = vehicleSummaries.FirstOrDefault(a => a.Vin.Equals(summaryRequest.Vehicle.Vin));

                if (vehicleSummary == null)
                {
                    continue;
                }
                
                this.UpdateVehicleSummaryDataIfNotPending(summaryRequest.Vehicle, vehicleSummary, vehiclesPendingUpdates);
            }
        }

        /// <inheritdoc/>
        public async Task ApplyConnectedVehicleSummaryData(Vehicle vehicle, ConnectedVehicleSummary vehicleSummary)
        {
            // Lock since we don't want the below call executing while we're wanting to put and applying new summary data.
            var isLocked = false;
            // Same snapshot-under-lock pattern as the batch overload; after a deadlock the summary
            // is not applied.
            var vehiclesPendingUpdates = new List<string>();

            try
            {
                await this.vehicleSettingsMutex.WaitAsync();

                isLocked = true;
                vehiclesPendingUpdates = VehiclesPendingSettingsUpdate.ToList();
            }
            catch (SafeMutexDeadlockException deadlockException)
            {
                this.Log().Debug(deadlockException,
                    "[SafeMutex] Deadlock encountered applying new summary data - this occurs during the wait time for the remote toggle. This update will be ignored.");
                return;
            }
            finally
            {
                if (isLocked)
                {
                    this.vehicleSettingsMutex.Release();
                }
            }
            
            // Uses the snapshot taken under the lock, so a VIN added after the snapshot does not
            // block this summary.
            this.UpdateVehicleSummaryDataIfNotPending(vehicle, vehicleSummary, vehiclesPendingUpdates);
        }

        /// <inheritdoc/>
        public void AddVehicleToIgnoreSummaryData(string vin)
        {
            var isLocked = false;

            try
            {
                // This is a blocking wait, unlike the asynchronous waits on vehicleSettingsMutex.
                this.ignoredVehiclesMutex.Wait();
                isLocked = true;

                // Contains compares exactly, so "ABC1" and "abc1" can both be listed, while the
                // pending checks treat them as the same VIN.
                if (!VehiclesPendingSettingsUpdate.Contains(vin))
                {
                    VehiclesPendingSettingsUpdate.Add(vin);
                }
                return;
            }
            catch (SafeMutexDeadlockException deadlockException)
            {
                this.Log().Warn(deadlockException, "[SafeMutex]: failed to add vehicle to ignore summary data; exiting.");
            }
            finally
            {
                if (isLocked)
                {
                    this.ignoredVehiclesMutex.Release();
                }
            }
        }

        /// <summary>
        /// Drops the VIN's record of a dismissed pending-setting alert, so the alert shows again.
        /// </summary>
        public void ReplaceDismissedAlert(Vehicle vehicle) => Xamarin.Essentials.Preferences.Remove(vehicle.Vin);

        /// <inheritdoc />
        public void RemoveVehicleFromIgnoreSummaryData(string vin)
        {
            var isLocked = false;

            try
            {
                this.ignoredVehiclesMutex.Wait();
                isLocked = true;

                // Removing a VIN that is not listed does nothing. Only an exact match is removed.
                if (VehiclesPendingSettingsUpdate.Contains(vin))
                {
                    VehiclesPendingSettingsUpdate.Remove(vin);
                }

                return;
            }
            catch (SafeMutexDeadlockException deadlockException)
            {
                this.Log().Warn(deadlockException, "[SafeMutex]: failed to remove vehicle from ignore summary data; exiting.");
            }
            finally
            {
                if (isLocked)
                {
                    this.ignoredVehiclesMutex.Release();
                }
            }
        }
        
        public IEnumerable<string> GetVehiclesIgnoringSummaryData()
        {
            // Returns a copy, so callers cannot change the pending collection through the result.
            // The copy is empty when no VIN is pending.
            var values = new List<string>();

            if (VehiclesPendingSettingsUpdate.Any())
            {
                values.AddRange(VehiclesPendingSettingsUpdate);
            }

            return values;
        }

        /// <inheritdoc/>
        public bool IsVehicleIgnoringSummaryData(string vin)
        {
            // Uses an exact comparison, whereas DoesVehicleHavePendingUpdate ignores case.
            return VehiclesPendingSettingsUpdate.Contains(vin);
        }

        private async Task<Vehicle> GetVehicleAsync(Guid vehicleGuid)
        {
            // The repository key is the Guid in its default string form, lowercase hex with
            // hyphens.
            return await vehicleRepository.Get(vehicleGuid.ToString());
        }

        /// <summary>
        /// The try only covers scheduling. The action given to BeginInvoke runs later, so an
        /// exception inside it is not caught here, including one from a vehicle without
        /// ConnectedVehicleData. The applied settings are kept in memory and announced but not
        /// written to the repository.
        /// </summary>
        private void UpdateVehicleSummaryDataIfNotPending(Vehicle vehicle, ConnectedVehicleSummary vehicleSummary, IEnumerable<string> vehiclesWithPendingUpdate)
        {
            try
            {
                var securitySettings = vehicleSummary?.VehicleSecuritySettings;

                // Skip updating vehicle data if its settings are currently pending update.
                if (vehiclesWithPendingUpdate.Any(a => a.Equals(vehicle.Vin, StringComparison.InvariantCultureIgnoreCase)))
                {
                    return;
                }

                if (securitySettings != null)
                {
                    this.threadHelper.BeginInvoke(() =>
                    {
                        if (vehicle.ConnectedVehicleData.SecuritySettings != null)
                        {
                            // The stored permission flag replaces the one on the summary's
                            // settings, because UpdateAndGetAsync sets that flag locally from the
                            // roles service.
                            securitySettings.HasLocationAlertPermissions = vehicle.ConnectedVehicleData.SecuritySettings.HasLocationAlertPermissions;
                        }

                        vehicle.ConnectedVehicleData.SecuritySettings = securitySettings;
                        eventHub.Publish(new VehicleSecuritySettingsUpdatedMessage(vehicle));
                    });
                }
            }
            catch (Exception e)
            {
                this.Log().Error(e);
            }
        }

        private bool DoesVehicleHavePendingUpdate(Vehicle vehicle)
        {
           // The comparison ignores case; for example, a listed "abc123" counts as pending for a
           // vehicle with VIN "ABC123".
           return VehiclesPendingSettingsUpdate.Any(a => a.Equals(vehicle.Vin, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
