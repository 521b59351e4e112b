/*
 * Remote policy calls: one policy by VIN, all policies, policies for a set of VINs, all policies
 * for the user, and UpdateVehicleSettings, which returns the settings contract. Unlike
 * IRolesService, none of them takes a cache flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using RoleService.Contracts;

namespace DalleVik.Portable.Services
{
    public interface IRolesServiceClient
    {
        Task<VehiclePolicyContract> GetVehiclePolicy(string vin);
        Task<IReadOnlyCollection<VehiclePolicyContract>> GetVehiclePolicies();
        Task<IReadOnlyCollection<VehiclePolicyContract>> GetVehiclePolicyForVins(IEnumerable<string> vins);
        Task<IReadOnlyCollection<VehiclePolicyContract>> GetAllVehiclePoliciesForUser();
        Task<VehicleSettingsContract> UpdateVehicleSettings(string vin, VehicleSettingsContract vehicleSettingsContract);
    }
}
