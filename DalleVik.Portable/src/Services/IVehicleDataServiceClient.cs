/*
 * Remote counterpart keyed by a string guid; Post sends a VehicleDataDto instead of VehicleData.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public interface IVehicleDataServiceClient
    {
        Task<VehicleData> Get(string vehicleGuid);
        Task Post(string vehicleGuid, VehicleDataDto dto);
    }
}
