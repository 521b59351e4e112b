/*
 * Vehicle data keyed by vehicle Guid: Get and Update both return VehicleData, and Post also takes
 * the VIN.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public interface IVehicleDataService
    {
        Task<VehicleData> Get(Guid vehicleGuid);
        Task<VehicleData> Update(Guid vehicleGuid);
        Task Post(Guid vehicleGuid, string vin, VehicleData data);
    }
}
