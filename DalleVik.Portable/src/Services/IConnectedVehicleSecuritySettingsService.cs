/*
 * Declares the vehicle security-settings contract, with overloads that read, refresh or write
 * settings by Guid, Vehicle or IGarageable. It also keeps a set of vins that are marked to ignore
 * summary data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public interface IConnectedVehicleSecuritySettingsService : IConnectedVehicleSummaryDataHandler
    {
        Task<VehicleSecuritySettings> GetAsync(Guid vehicleGuid);
        Task<VehicleSecuritySettings> GetAsync(Vehicle vehicle);
        /// <summary>
        /// includeDeleted defaults to false and appears only on the UpdateAndGet overloads.
        /// </summary>
        Task<VehicleSecuritySettings> UpdateAndGetAsync(Guid vehicleGuid, bool includeDeleted = false);
        Task<VehicleSecuritySettings> UpdateAndGetAsync(Vehicle vehicle, bool includeDeleted = false);
        Task<VehicleSecuritySettings> UpdateAndGetAsync(IGarageable garageable, bool includeDeleted = false);

        /// <summary>
        /// Returns a bool result, unlike the settings-returning reads.
        /// </summary>
        Task<bool> PutAsync(Guid vehicleGuid, VehicleSecuritySettings securitySettings);
        Task<bool> PutAsync(Vehicle vehicle, VehicleSecuritySettings securitySettings);
        Task<bool> PutAsync(IGarageable garageable, VehicleSecuritySettings securitySettings);

        /// <summary>
        /// Vehicles are added to and removed from the ignore set by vin string.
        /// </summary>
        void AddVehicleToIgnoreSummaryData(string vin);
        void RemoveVehicleFromIgnoreSummaryData(string vin);

        IEnumerable<string> GetVehiclesIgnoringSummaryData();
        bool IsVehicleIgnoringSummaryData(string vin);
        void ReplaceDismissedAlert(Vehicle vehicle);
    }
}
