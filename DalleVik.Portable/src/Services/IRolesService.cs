/*
 * Vehicle policy contract built on VehiclePolicyContract: fetch or update policies by VIN or by
 * garage member, look them up in batches, and check permissions. The async permission overloads
 * that take a VIN or a garageable use the cached policy unless told otherwise. HasPermission and
 * HasAnyPermission work synchronously on a policy the caller already holds.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using RoleService.Contracts;

namespace DalleVik.Portable.Services
{
    public interface IRolesService
    {
        event EventHandler<VehiclePolicyContract> OnVehiclePolicyUpdated;
        Task<VehiclePolicyContract> GetVehiclePolicy(string vin);
        Task<VehiclePolicyContract> GetVehiclePolicy(IGarageable garageMember);
        /// <summary>
        /// isFromPOP defaults to false; OnVehiclePolicyUpdated carries a VehiclePolicyContract.
        /// </summary>
        Task<VehiclePolicyContract> UpdateVehiclePolicy(string vin, bool isFromPOP = false);
        Task<IReadOnlyCollection<VehiclePolicyContract>> GetVehiclePolicyForVins(IEnumerable<string> vins, bool useCachedPolicy = true);
        Task UpdateVehiclePolicies(IEnumerable<Vehicle> vehicles, bool useCachedPolicy = true);
        Task<bool> HasPermissionAsync(IGarageable garageable, string riderId, string permissionKey, bool useCachedPolicy = true);
        Task<bool> HasPermissionAsync(string vin, string permissionKey, bool useCachedPolicy = true);
        Task<bool> HasPermissionAsync(string permissionKey, VehiclePolicyContract policy);
        bool HasPermission(string riderId, string permissionKey, VehiclePolicyContract policy);
        bool HasAnyPermission(string riderId, IEnumerable<string> permissionKeys, VehiclePolicyContract policy);
        Task<bool> UserHasAnyPolicy(string riderId);
    }
}
