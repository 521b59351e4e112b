using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSummary;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable.Services.ConnectedVehicle
{
    public class ConnectedVehicleService : IConnectedVehicleService, IEnableLogger
    {
        private readonly IGarageService garageService;
        private readonly IConnectedVehicleLocationService connectedVehicleLocationService;
        private readonly IConnectedVehicleSummaryServiceClient connectedVehicleSummaryServiceClient;
        private readonly IConnectedVehicleSecuritySettingsService connectedVehicleSecuritySettingsService;
        private readonly IConnectedVehicleIgnitionSecurityService connectedVehicleIgnitionSecurityService;
        private readonly IVehiclePrivacySettingsService vehiclePrivacySettingsService;
        private readonly IEnumerable<IConnectedVehicleSummaryDataHandler> connectedVehicleSummaryDataHandlers;
        private readonly IRepository<Vehicle> vehicleRepository;
        private readonly IRolesService rolesService;
        private readonly IAuthStateService authStateService;
        private readonly IThreadInvocationHelper threadHelper;
        private readonly IEventHub eventHub;
        private Dictionary<string, IEnumerable<Vehicle>> vehiclesByPermission = new Dictionary<string, IEnumerable<Vehicle>>();
        private bool showDebugInfo;

        /// <summary>
        /// Called when the vehicle permissions for the current user have changed
        /// </summary>
        /// <remarks>
        /// This occurs when:
        /// - New Garage members come or go, or their permissions change
        /// - A policy update is received for the current user
        /// - The current user logs out
        /// </remarks>
        public event EventHandler VehiclePermissionsChanged;
        private DalleVik.Portable.Extensions.SafeMutex vehicleSummaryMutex = new DalleVik.Portable.Extensions.SafeMutex();


        public ConnectedVehicleService(
            IGarageService garageService,
            IConnectedVehicleLocationService connectedVehicleLocationService,
            IConnectedVehicleSummaryServiceClient connectedVehicleSummaryServiceClient,
            IConnectedVehicleSecuritySettingsService connectedVehicleSecuritySettingsService,
            IConnectedVehicleIgnitionSecurityService connectedVehicleIgnitionSecurityService,
            IVehiclePrivacySettingsService vehiclePrivacySettingsService,
            IEnumerable<IConnectedVehicleSummaryDataHandler> connectedVehicleSummaryDataHandlers,
            IRepository<Vehicle> vehicleRepository,
            IRolesService rolesService,
            IAuthStateService authStateService,
            IThreadInvocationHelper threadHelper,
            IEventHub eventHub)
        {
            this.garageService = garageService;
            this.connectedVehicleLocationService = connectedVehicleLocationService;
            this.connectedVehicleSummaryServiceClient = connectedVehicleSummaryServiceClient;
            this.connectedVehicleSecuritySettingsService = connectedVehicleSecuritySettingsService;
            this.connectedVehicleIgnitionSecurityService = connectedVehicleIgnitionSecurityService;
            this.vehiclePrivacySettingsService = vehiclePrivacySettingsService;
            this.connectedVehicleSummaryDataHandlers = connectedVehicleSummaryDataHandlers;
            this.vehicleRepository = vehicleRepository;
            this.rolesService = rolesService;
            this.authStateService = authStateService;
            this.threadHelper = threadHelper;
            this.eventHub = eventHub;

            eventHub.Subscribe<AuthenticationStateChangedMessage>(msg => { ResetCache(); });
            rolesService.OnVehiclePolicyUpdated += RolesService_OnVehiclePolicyUpdated;
            garageService.OnGarageMembersChanged += GarageService_OnGarageMembersChanged;
        }

        public async Task<bool> HasConnectedVehicleWithPermission(string permissionKey, bool useCachedPolicy = true)
        {
            var vehiclesWithPermissionKey = await GetConnectedVehiclesWithPermission(permissionKey, useCachedPolicy);
            return vehiclesWithPermissionKey.Any();
        }

        public async Task<IEnumerable<Vehicle>> GetConnectedVehiclesWithPermission(string permissionKey, bool useCachedPolicy = true)
        {
            var results = new List<Vehicle>();
            try
            {
                if (useCachedPolicy)
                {
                    if (vehiclesByPermission?.ContainsKey(permissionKey) ?? false)
                    {
                        return vehiclesByPermission[permissionKey];
                    }
                }

                var vehicles = garageService.GarageMembers.OfType<Vehicle>().Where(a => !String.IsNullOrEmpty(a.Vin)).ToList();
                await rolesService.UpdateVehiclePolicies(vehicles, useCachedPolicy);

                var riderId = authStateService.CurrentAuthenticatedUser?.Profile?.RiderId;

                foreach (var vehicle in vehicles)
                {
                    var vehiclePolicy = vehicle.ConnectedVehicleData?.VehiclePolicy;
                    if (rolesService.HasPermission(riderId, permissionKey, vehiclePolicy))
                    {
                        results.Add(vehicle);
                    }
                }

                vehiclesByPermission[permissionKey] = results;
            }
            catch (Exception ex)
            {
                this.Log().Error(ex);
            }

            return results;
        }

        public async Task<ConnectedVehicleSummary> GetVehicleSummary(Vehicle vehicle,
            DateTime? dateSinceLastRequest = null,
            bool? activeAlerts = null,
            bool? vehicleLocationSecurity = null,
            bool? vehicleIgnitionSecurity = null,
            bool? vehiclePrivacy = null,
            bool? rideSettings = null,
            bool? status = null,
            bool? telemetry = null,
            bool? location = null,
            IEnumerable<string> remoteOperationCodes = null)
        {
            if (String.IsNullOrEmpty(vehicle?.Vin))
                throw new ArgumentNullException("Vin is required in order to get the Vehicle's summary data.");

#if DEBUG
            LogHost.Default.Debug($"~~~~~~Performing GetVehicleSummary for Vin '{vehicle?.Vin}' (Connected={vehicle?.DeviceConnected}");
#endif

            ConnectedVehicleSummary vehicleSummary = null;
            try
            {
                vehicleSummary = await connectedVehicleSummaryServiceClient.Post(new ConnectedVehicleSummaryRequest(vehicle, false, dateSinceLastRequest, activeAlerts, vehicleLocationSecurity, vehicleIgnitionSecurity, vehiclePrivacy, rideSettings, status, telemetry, location, true, remoteOperationCodes));
                
#if DEBUG
                LogHost.Default.Debug($"~~~~~~Done GetVehicleSummary for Vin '{vehicle?.Vin}' (Connected={vehicle?.DeviceConnected}");
#endif
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Failed to retrieve vehicle summary.");
            }

            return vehicleSummary ?? new ConnectedVehicleSummary()
            {
                Vin = vehicle.Vin
            };
        }


        public async Task<ConnectedVehicleSummary> GetVehicleSummaryAndUpdate(Vehicle vehicle,
            bool isSelectedGarageMember,
            DateTime? dateSinceLastRequest = null,
            bool? activeAlerts = null,
            bool? vehicleLocationSecurity = null,
            bool? vehicleIgnitionSecurity = null,
            bool? vehiclePrivacySetting = null,
            bool? status = null,
            bool? location = null,
            IEnumerable<string> remoteOperationCodes = null
       )
        {
            if (vehicle == null)
                throw new ArgumentNullException("Vehicle is required in order to get and update its summary data.");

            ConnectedVehicleSummary vehicleSummary = new ConnectedVehicleSummary() { Vin = vehicle.Vin };
            bool isLocked = false;
            try
            {

                isLocked = await this.vehicleSummaryMutex.WaitAsync();
#if DEBUG
                LogHost.Default.Debug($"~~~~~~Performing GetVehicleSummaryAndUpdate for Vin '{vehicle?.Vin}' (Connected={vehicle?.DeviceConnected})");
#endif

                vehicleSummary = await GetVehicleSummary(vehicle, dateSinceLastRequest, activeAlerts, vehicleLocationSecurity, vehicleIgnitionSecurity, vehiclePrivacySetting, null, status, null, location, remoteOperationCodes);

#if DEBUG
                LogHost.Default.Debug($"~~~~~~Done GetVehicleSummaryAndUpdate for Vin '{vehicle?.Vin}' (Connected={vehicle?.DeviceConnected})");
#endif
                var request = new ConnectedVehicleSummaryRequest(vehicle, isSelectedGarageMember, dateSinceLastRequest, activeAlerts, vehicleLocationSecurity, vehicleIgnitionSecurity, vehiclePrivacySetting, null, null, null, location, true);
                ApplyVehicleSummaryData(new List<ConnectedVehicleSummaryRequest> { request }, new List<ConnectedVehicleSummary> { vehicleSummary });
            }
            catch (SafeMutexDeadlockException ex)
            {
                Console.WriteLine($"[SafeMutex] Deadlock encountered getting vehicle summary and updating vin='{vehicle.Vin}'; exiting. {ex}");
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to get and update vehicle summary.");
            }
            finally
            {

                if (isLocked)
                    this.vehicleSummaryMutex.Release();
            }
            return vehicleSummary;
        }


        /// <summary>
        /// One request per connected vehicle in the garage, for its active alerts and location security settings.
        /// </summary>
        public Task<List<ConnectedVehicleSummaryRequest>> GetVehicleSummaryRequestsBasedOnPersistedAndCachedData() =>
            Task.FromResult(garageService.SkuGarageMembers.OfType<Vehicle>().Where(v => v.ConnectedDataProperties != null)
                .Select(v => new ConnectedVehicleSummaryRequest(v, Equals(garageService.SelectedGarageMember, v), getActiveAlerts: true, getLocationSecurity: true)).ToList());

        public async Task<IEnumerable<ConnectedVehicleSummary>> GetVehicleSummariesAndUpdate(List<ConnectedVehicleSummaryRequest> vehicleSummaryRequests)
        {
            if (vehicleSummaryRequests?.Any() == false)
                throw new ArgumentNullException("At least 1 Vehicle is required in order to get and update its summary data.");

#if DEBUG
            LogHost.Default.Debug($"~~~~~~Performing GetVehicleSummariesAndUpdate for Vin(s) '{vehicleSummaryRequests?.Select(a => a.Vehicle?.Vin)}'");
#endif

            var results = new List<ConnectedVehicleSummary>();
            bool isLocked = false;
            try
            {
                isLocked = await this.vehicleSummaryMutex.WaitAsync();

                results.AddRange(await connectedVehicleSummaryServiceClient.Post(vehicleSummaryRequests));

#if DEBUG
                LogHost.Default.Debug($"~~~~~~Done GetVehicleSummariesAndUpdate for Vin(s) '{vehicleSummaryRequests.Select(a => a.Vehicle?.Vin)}'");
#endif
                ApplyVehicleSummaryData(vehicleSummaryRequests, results);
            }
            catch (SafeMutexDeadlockException ex)
            {
                Console.WriteLine($"[SafeMutex] Deadlock encountered getting vehicle summaries and updating '{vehicleSummaryRequests.Count}' vehicles; exiting. {ex}");
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to get and update vehicle summaries.");
            }
            finally
            {
                if (isLocked)
                    this.vehicleSummaryMutex.Release();
            }

            return results;
        }

        protected void ApplyVehicleSummaryData(IEnumerable<ConnectedVehicleSummaryRequest> vehicleSummaryRequests, IEnumerable<ConnectedVehicleSummary> vehicleSummaries)
        {
#if DEBUG
            LogHost.Default.Debug($"~~~~~~Performing ApplyVehicleSummaryData for Vin(s) '{vehicleSummaries.Select(a => a.Vin)}'");
#endif

            Vehicle selectedVehicle = null;
            ConnectedVehicleSummary selectedVehicleSummary = null;
            if (garageService.SelectedGarageMember is Vehicle gm)
            {
                selectedVehicle = gm;
                selectedVehicleSummary = vehicleSummaries.FirstOrDefault(a => a.Vin == selectedVehicle.Vin);
            }

            threadHelper.InvokeOnBackgroundThread(async () =>
            {
#if DEBUG
                LogHost.Default.Debug($"~~~~~~Starting thread work for ApplyVehicleSummaryData for Vin(s) '{vehicleSummaries.Select(a => a.Vin)}'");
#endif
                await connectedVehicleSecuritySettingsService.ApplyConnectedVehicleSummaryData(vehicleSummaryRequests, vehicleSummaries);
                await connectedVehicleLocationService.ApplyConnectedVehicleSummaryData(vehicleSummaryRequests, vehicleSummaries, selectedVehicle?.Vin);
                await connectedVehicleIgnitionSecurityService.ApplyConnectedVehicleSummaryData(vehicleSummaryRequests, vehicleSummaries);
                await vehiclePrivacySettingsService.ApplyConnectedVehicleSummaryData(vehicleSummaryRequests, vehicleSummaries);
                foreach (var handler in connectedVehicleSummaryDataHandlers.OrderBy(a => a.ConnectedVehicleSummaryDataOrderOfOperations))
                {
                    await handler.ApplyConnectedVehicleSummaryData(vehicleSummaryRequests, vehicleSummaries);
                }

                foreach (var vehicle in vehicleSummaryRequests.Where(a => a.Vehicle != null)
                                                              .Select(a => a.Vehicle))
                {
                    await vehicleRepository.Upsert(vehicle);
                }

#if DEBUG
                LogHost.Default.Debug($"~~~~~~Done thread work ApplyVehicleSummaryData for Vin(s) '{vehicleSummaries.Select(a => a.Vin)}'");
#endif
            }).Forget();

            if (selectedVehicleSummary != null && selectedVehicle != null)
                eventHub.Publish(new EntityLocateMessage(selectedVehicle, selectedVehicle.GuidKey));

#if DEBUG
            LogHost.Default.Debug($"~~~~~~Done ApplyVehicleSummaryData for Vin(s) '{vehicleSummaries.Select(a => a.Vin)}'");
#endif
        }

        private void RolesService_OnVehiclePolicyUpdated(object sender, RoleService.Contracts.VehiclePolicyContract e)
        {
            ResetCache();
        }

        private void GarageService_OnGarageMembersChanged(object sender, IEnumerable<IGarageable> e)
        {
            ResetCache();
        }

        private void ResetCache()
        {
            vehiclesByPermission.Clear();
            VehiclePermissionsChanged?.Invoke(this, new EventArgs());
        }
    }
}
