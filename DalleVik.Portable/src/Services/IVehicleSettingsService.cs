/*
 * Vehicle ride settings by VIN, singly or in batches, with useCache defaulting to true. Post
 * stores settings, and VehicleSettingsChanged carries a VehicleSettings.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public interface IVehicleSettingsService
    {
        event EventHandler<VehicleSettings> VehicleSettingsChanged;

        Task<VehicleSettings> GetVehicleRideSetting(string vehicleVin, bool useCache = true);
        Task<IEnumerable<VehicleSettings>> GetVehicleRideSettings(IEnumerable<string> vins, bool useCache = true);
        Task Post(string vin, VehicleSettings vehicleSettings);
    }
}
