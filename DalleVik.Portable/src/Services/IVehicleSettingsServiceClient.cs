/*
 * Remote settings calls by VIN, singly or in batches, with no cache flag; Post sends a
 * VehicleSettingsDto.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public interface IVehicleSettingsServiceClient
    {
        Task<VehicleSettings> Get(string vehicleVin);
        Task<IEnumerable<VehicleSettings>> Get(IEnumerable<string> vehicleVins);
        Task Post(string vehicleVin, VehicleSettingsDto vehicleSettingsDto);
    }
}
