/*
 * Looks up vehicle policies and answers whether a rider holds given permission keys on a vehicle.
 * Most lookups require the owner-controls feature; an explicit refresh and the permission paths
 * that fetch directly do not. Policies come from rolesServiceClient, are kept in an in-memory
 * cache with a 24-hour expiry, and are written to the garage service by StorePolicy.
 * UpdateVehiclePolicy raises OnVehiclePolicyUpdated when a fetched policy differs from the cached
 * one, or every time when forced. Permission checks first resolve a policy from the cache or the
 * service, then ask that policy whether the rider's ObjectId holds the key.
 */
using MongoDB.Bson;
using Newtonsoft.Json;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using RoleService.Contracts;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public class RolesService : IRolesService, IEnableLogger
    {
        /// <summary>
        /// 60 * 24 = 1440 minutes, applied to the cache's Expiration in the constructor.
        /// </summary>
        private const int ExpirationDurationInMinutes = 60 * 24; // Expire in 24 Hours

        private readonly IFeatureService featureService;
        private readonly IRolesServiceClient rolesServiceClient;
        private readonly IAuthStateService authStateService;
        /// <summary>
        /// Invoked on every StorePolicy call, so the garage service is obtained at store time
        /// rather than at construction.
        /// </summary>
        private readonly Func<IGarageService> garageServiceFunc;
        private readonly IInMemoryDataCache<VehiclePolicyContract> vehiclePolicyCache;
        private bool showDebugInfo = false;


        /// <summary>
        /// Raised only from UpdateVehiclePolicy, after the new policy has been written to the cache
        /// and the garage service.
        /// </summary>
        public event EventHandler<VehiclePolicyContract> OnVehiclePolicyUpdated;


        public RolesService(
                                IFeatureService featureService,
                                IRolesServiceClient rolesServiceClient,
                                IAuthStateService authStateService,
                                Func<IGarageService> garageServiceFunc,
                                IInMemoryDataCache<VehiclePolicyContract> vehiclePolicyCache
                           )
        {
            this.featureService = featureService;
            this.rolesServiceClient = rolesServiceClient;
            this.authStateService = authStateService;
            this.garageServiceFunc = garageServiceFunc;

            this.vehiclePolicyCache = vehiclePolicyCache;
            // Set on the injected cache before any lookup, so every entry stored by this service
            // expires after 24 hours.
            this.vehiclePolicyCache.Expiration = TimeSpan.FromMinutes(ExpirationDurationInMinutes);
        }


        /// <summary>
        /// Returns null for an empty VIN or when owner controls are off. A cache hit returns the
        /// cached policy without a network call. A miss goes through UpdateVehiclePolicy with
        /// isFromPOP false, where the null cached value never matches, so the fetched policy is
        /// stored and the event raised.
        /// </summary>
        public async Task<VehiclePolicyContract> GetVehiclePolicy(string vin)
        {
            if (showDebugInfo) { }
            if (string.IsNullOrEmpty(vin) || !featureService.IsOwnerControlsEnabled())
            {
                return null;
            }

            // The null-conditional makes a null cache count as a miss instead of throwing here.
            if ((vehiclePolicyCache?.ContainsKey(vin)).GetValueOrDefault())
            {
                return vehiclePolicyCache.Retrieve(vin);
            }
            else
            {
                return await UpdateVehiclePolicy(vin, false);
            }
        }


        /// <summary>
        /// Only a Vehicle with a VIN, and only with owner controls on, is looked up. Its
        /// ConnectedVehicleData is created if absent and receives the result, which may be null.
        /// Any other garage member returns null and is left untouched.
        /// </summary>
        public async Task<VehiclePolicyContract> GetVehiclePolicy(IGarageable garageMember)
        {
            VehiclePolicyContract policy = null;

            if (showDebugInfo) { }
            if (garageMember is Vehicle vehicle && !string.IsNullOrEmpty(vehicle.Vin) && featureService.IsOwnerControlsEnabled())
            {
                policy = await GetVehiclePolicy(vehicle.Vin);
                if (vehicle.ConnectedVehicleData == null)
                {
                    vehicle.ConnectedVehicleData = new ConnectedVehicleData();
                }
                vehicle.ConnectedVehicleData.VehiclePolicy = policy;
            }

            return policy;
        }


        /// <summary>
        /// Always asks the service and skips the feature check. A null reply returns null and
        /// leaves the cache as it is. Any exception, including one thrown by StorePolicy or by an
        /// event handler, is swallowed and yields null.
        /// </summary>
        public async Task<VehiclePolicyContract> UpdateVehiclePolicy(string vin, bool isFromPOP = false)
        {
            if (showDebugInfo) { }
            try
            {
                var policy = await rolesServiceClient.GetVehiclePolicy(vin);
                if (policy != null)
                {
                    if (isFromPOP == false)
                    {
                        // Fetch the Vehicle Policy in the local cache (if any), otherwise null is returned
                        var policyCache = vehiclePolicyCache.Retrieve(vin);

                        // Only if the cached and the service Vehicle Policies don't match,
                        // the local cache is updated and the update event is raised
                        if (!DoPoliciesMatch(policyCache, policy))
                        {
                            await StorePolicy(policy);
                            OnVehiclePolicyUpdated?.Invoke(this, policy);
                        }
                    }
                    else
                    {
                        // The forced path stores and raises the event even when the policy equals
                        // the cached one.
                        await StorePolicy(policy);
                        OnVehiclePolicyUpdated?.Invoke(this, policy);
                    }
                }
                return policy;
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// Attaches policies to the given vehicles. When the lookup returns nothing, for example
        /// because owner controls are off or the fetch failed, no vehicle is modified. Otherwise
        /// every vehicle's VehiclePolicy is overwritten, with null where no policy matched.
        /// </summary>
        public async Task UpdateVehiclePolicies(IEnumerable<Vehicle> vehicles, bool useCachedPolicy = true)
        {
            if (showDebugInfo) { }

            if (vehicles == null || !vehicles.Any())
            {
                return;
            }

            // Vehicles without a VIN are left out of the request but still take part in the
            // assignment loop below.
            var vins = vehicles?.Where(v => !string.IsNullOrEmpty(v?.Vin)).Select(v => v.Vin).ToList();
            var policies = await GetVehiclePolicyForVins(vins, useCachedPolicy);
            if (policies.Any())
            {
                foreach (var vehicle in vehicles)
                {
                    // For vehicles A and B with only A's policy returned, B's VehiclePolicy is set
                    // to null, replacing any earlier value.
                    var policy = policies.FirstOrDefault(a => a.Vin == vehicle.Vin);

                    if (vehicle.ConnectedVehicleData == null)
                    {
                        vehicle.ConnectedVehicleData = new ConnectedVehicleData();
                    }
                    vehicle.ConnectedVehicleData.VehiclePolicy = policy;
                }
            }

            return;
        }


        /// <summary>
        /// Returns an empty list when owner controls are off. With useCachedPolicy, for VINs [A, B,
        /// C] where only A is cached, results start as [A] and only [B, C] go to the service in one
        /// call. Fetched policies are stored in the cache and the garage service, but without the
        /// comparison or event that UpdateVehiclePolicy applies.
        /// </summary>
        public async Task<IReadOnlyCollection<VehiclePolicyContract>> GetVehiclePolicyForVins(
                                                                                IEnumerable<string> vins,
                                                                                bool useCachedPolicy = true
                                                                              )
        {
            if (showDebugInfo) { }
            var results = new List<VehiclePolicyContract>();

            if (featureService.IsOwnerControlsEnabled())
            {
                var vinsNotInCache = new List<string>();

                if (!useCachedPolicy)
                {
                    vinsNotInCache.AddRange(vins);
                }
                else
                {
                    foreach (var vin in vins)
                    {
                        if (vehiclePolicyCache.ContainsKey(vin))
                        {
                            var cachedPolicy = vehiclePolicyCache.Retrieve(vin);
                            results.Add(cachedPolicy);
                        }
                        else
                        {
                            vinsNotInCache.Add(vin);
                        }
                    }
                }

                if (vinsNotInCache.Any())
                {
                    if (showDebugInfo) { }
                    
                    try
                    {
                        var policies = await rolesServiceClient.GetVehiclePolicyForVins(vinsNotInCache);

                        foreach (var policy in policies)
                        {
                            await StorePolicy(policy);
                            results.Add(policy);
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Log().Debug(ex, "Failed to get Vehicle Policy");
                        // A failed fetch discards the cached policies already gathered and returns
                        // an empty list.
                        return new List<VehiclePolicyContract>().AsReadOnly();
                    }
                }
            }
            if (showDebugInfo) { }
            return results;
        }


        /// <summary>
        /// Anything that isn't a Vehicle has no policy and is denied.
        /// </summary>
        public async Task<bool> HasPermissionAsync(IGarageable garageable, string riderId, string permissionKey, bool useCachedPolicy = true)
        {
            if (!(garageable is Vehicle vehicle))
            {
                return false;
            }

            return await HasPermissionAsync(vehicle.Vin, riderId, permissionKey, useCachedPolicy);
        }


        /// <summary>
        /// Uses the signed-in user's rider id; with no user the id is null and the check returns
        /// false.
        /// </summary>
        public async Task<bool> HasPermissionAsync(string vin, string permissionKey, bool useCachedPolicy = true)
        {
            var riderId = authStateService.CurrentAuthenticatedUser?.Profile?.RiderId;

            return await HasPermissionAsync(vin, riderId, permissionKey, useCachedPolicy);
        }

        /// <summary>
        /// Evaluates the supplied policy as it is, without any cache or service lookup, and returns
        /// an already completed task.
        /// </summary>
        public Task<bool> HasPermissionAsync(string permissionKey, VehiclePolicyContract policy)
        {
            if (showDebugInfo) { }

            var riderId = authStateService.CurrentAuthenticatedUser?.Profile?.RiderId;

            // The MongoDB ObjectId string constructor throws when riderId isn't a valid
            // 24-character hex id.
            bool _hasPermission = !string.IsNullOrEmpty(riderId) && (policy?.HasPermission(new ObjectId(riderId), permissionKey) ?? false);

            if (showDebugInfo) { }
            return Task.FromResult(_hasPermission);
        }

        /// <summary>
        /// Empty arguments or a null policy deny before riderId is parsed, so an empty id never
        /// reaches the ObjectId constructor.
        /// </summary>
        public bool HasPermission(string riderId, string permissionKey, VehiclePolicyContract policy)
        {
            if (string.IsNullOrEmpty(riderId) || string.IsNullOrEmpty(permissionKey) || policy == null)
            {
                return false;
            }

            return HasPermission(new ObjectId(riderId), permissionKey, policy);
        }

        /// <summary>
        /// Parses riderId once and stops at the first granted key. Empty keys are skipped, and a
        /// null policy makes every key fail in the private HasPermission.
        /// </summary>
        public bool HasAnyPermission(string riderId, IEnumerable<string> permissionKeys, VehiclePolicyContract policy)
        {
            if (string.IsNullOrEmpty(riderId) || permissionKeys == null || !permissionKeys.Any())
            {
                return false;
            }

            var riderObjectId = new ObjectId(riderId);
            foreach (var permissionKey in permissionKeys)
            {
                if (string.IsNullOrEmpty(permissionKey))
                {
                    continue;
                }

                if (HasPermission(riderObjectId, permissionKey, policy)) return true;
            }

            return false;
        }

        /// <summary>
        /// Fetches all of the signed-in user's vehicle policies and returns true if any names
        /// riderId as vehicle owner. Owner controls being off, an invalid riderId or a service
        /// failure all give false.
        /// </summary>
        public async Task<bool> UserHasAnyPolicy(string riderId)
        {
            try
            {
                if (!featureService.IsOwnerControlsEnabled())
                {
                    return false;
                }

                var riderObjectId = new ObjectId(riderId);

                var policies = await rolesServiceClient.GetAllVehiclePoliciesForUser();

                return policies.Any(p => p.IsVehicleOwner(riderObjectId));
            }
            catch (Exception ex)
            {
                this.Log().Debug(ex, "Failed to get Vehicle Policies for User");
            }

            return false;
        }

        /// <summary>
        /// Compares the JSON serializations of the two policies. If either is null the result is
        /// false, so two nulls don't match. Equal content with collection items in a different
        /// order serializes differently and also counts as a mismatch.
        /// </summary>
        public bool DoPoliciesMatch(VehiclePolicyContract first, VehiclePolicyContract second)
        {
            bool isFirstAndSecondMatching = false;

            if (first == null || second == null)
            {
                return false;
            }

            var firstPolicy = JsonConvert.SerializeObject(first);
            var secondPolicy = JsonConvert.SerializeObject(second);

            if (firstPolicy == secondPolicy)
            {
                isFirstAndSecondMatching = true;
            }

            return isFirstAndSecondMatching;
        }

        #region Private Members
        /// <summary>
        /// Shared by the public HasPermission and HasAnyPermission once the rider id has been
        /// parsed.
        /// </summary>
        private bool HasPermission(ObjectId riderId, string permissionKey, VehiclePolicyContract policy)
        {
            if (string.IsNullOrEmpty(permissionKey))
            {
                return false;
            }

            return policy?.HasPermission(riderId, permissionKey) ?? false;
        }

        /// <summary>
        /// A cached policy is read through GetVehiclePolicy, which returns null, and so denies,
        /// when owner controls are off. Otherwise UpdateVehiclePolicy fetches, stores and possibly
        /// raises the update event regardless of the feature.
        /// </summary>
        private async Task<bool> HasPermissionAsync(string vin, string riderId, string permissionKey, bool useCachedPolicy)
        {
            if (showDebugInfo) { }

            if (string.IsNullOrEmpty(vin))
            {
                return false;
            }

            VehiclePolicyContract policy = null;
            if (useCachedPolicy && vehiclePolicyCache.ContainsKey(vin))
            {
                policy = await GetVehiclePolicy(vin);
            }
            else
            {
                policy = await UpdateVehiclePolicy(vin);
            }

            var hasPermission = HasPermission(riderId, permissionKey, policy);

            if (showDebugInfo) { }
            return hasPermission;
        }

        /// <summary>
        /// Ignores null. The cache key is the policy's own Vin, not the VIN that was requested. The
        /// cache is written before the garage service call, so if that call throws, the cache still
        /// holds the new policy.
        /// </summary>
        private async Task StorePolicy(VehiclePolicyContract vehiclePolicy)
        {
            if (showDebugInfo) { }

            if (vehiclePolicy == null)
            {
                return;
            }

            vehiclePolicyCache.Store(vehiclePolicy.Vin, vehiclePolicy);
            await garageServiceFunc().UpdateVehiclePolicy(vehiclePolicy.Vin, vehiclePolicy);
        }
        #endregion
    }
}
