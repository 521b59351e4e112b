/*
 * Declares VIN-based vehicle work: reading vehicle resources, creating a Vehicle from a VIN, and
 * fetching raw VIN info or additional info with cancellation. It also declares copying a
 * VinResponseDto into an existing Vehicle.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Utilities;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Dto.V1;

namespace DalleVik.Portable.Services
{
	public interface IVinService
	{
		Task<IEnumerable<VehicleResource>> GetResources(string vehicleVin, bool forceRefresh);
		Task<Vehicle> CreateVehicleFromVin(string vin);
		Task<VinResponseDto> GetVinInfo(string vin, CancellationTokenSource cts);
		void PopulateVehicleFromVinResponseDto(Vehicle vehicle, VinResponseDto vinResponse);
		Task<Vehicle> GetVehicleAdditionalInfo(string vehicleuuid, CancellationTokenSource cts);
	}
}
