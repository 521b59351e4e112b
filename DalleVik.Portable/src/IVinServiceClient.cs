/*
 * Declares VIN-based server calls: look up a VIN, get warranty for a garage member, list vehicle
 * resources for a VIN, and fetch extra vehicle info by vehicle UUID. Every call requires a
 * cancellation token source.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Dto.V1;

namespace DalleVik.Portable
{
    public interface IVinServiceClient
    {
        Task<VinResponseDto> Get(string vinNumber, CancellationTokenSource tokenSource);
        Task<WarrantyResponseDto> GetWarranty(IGarageable garageMember, CancellationTokenSource tokenSource);
        Task<IEnumerable<VehicleResource>> GetVehicleResources(string vehicleVin, CancellationTokenSource ct);
        Task<Vehicle> GetVehicleAdditionalInfo(string vehicleUuid, CancellationTokenSource tokenSource);
    }
}
