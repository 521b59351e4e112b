/*
 * Reads, refreshes and deletes active alerts for connected vehicles. Each operation accepts either
 * a vehicle Guid or a Vehicle, and UpdateAndGetAsync also accepts any IGarageable. The read and
 * refresh calls return lists and take an includeDeleted flag that defaults to false.
 */
using DalleVik.Portable.Models;
using System;
using DalleVik.Portable.Models.Community;
using RoleService.Contracts;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace DalleVik.Portable.Services
{
    public interface IConnectedVehicleActiveAlertService
    {
        Task<List<ConnectedVehicleActiveAlert>> GetAsync(Guid vehicleGuid, bool includeDeleted = false);

        Task<List<ConnectedVehicleActiveAlert>> GetAsync(Vehicle vehicle, bool includeDeleted = false);

        Task<List<ConnectedVehicleActiveAlert>> UpdateAndGetAsync(Guid vehicleGuid, bool includeDeleted = false);

        /// <summary>
        /// The policy contract and the user profile may be omitted; both default to null.
        /// </summary>
        Task<List<ConnectedVehicleActiveAlert>> UpdateAndGetAsync(Vehicle vehicle, VehiclePolicyContract vehiclePolicy = null, UserProfileDetail userProfile = null, bool includeDeleted = false);

        Task<List<ConnectedVehicleActiveAlert>> UpdateAndGetAsync(IGarageable garageMember, bool includeDeleted = false);

        Task DeleteAsync(Guid vehicleGuid, string notificationType);

        Task DeleteAsync(Vehicle vehicle, string notificationType);
    }
}
