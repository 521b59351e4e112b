using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.DeviceManagement;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// Loads connected status, operations and eligibility for garage vehicles.
    /// </summary>
    public interface IConnectedVehicleDeviceManagementService
    {
        /// <summary>
        /// Returns Task with no result, so the status is delivered through the vehicles passed in.
        /// </summary>
        Task GetVehiclesConnectedStatus(IEnumerable<IGarageable> garageItems);
        Task GetVehicleConnectedStatus(Vehicle vehicle);
        Task<OperationInventory> GetVehicleOperations(string vin);

        /// <summary>
        /// Checks vehicle for eligibility in Connected Vehicle
        /// </summary>
        /// <param name="vehicle"></param>
        /// <param name="forceUpdate">force update if true otherwise use cache</param>
        /// <returns></returns>
        Task GetVehicleEligibilityStatus(Vehicle vehicle, bool forceUpdate = false);
    }
}
