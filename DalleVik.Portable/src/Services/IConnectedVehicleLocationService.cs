/*
 * Declares the connected-vehicle location contract, keyed by vehicle Guid or by IGarageable.
 * Single-vehicle calls return a list of locations, and batch calls return a dictionary from Guid
 * to list. The getDelta and createMapSnapshotFile flags default to false on every UpdateAndGet
 * overload. It extends the summary-data handler and adds apply overloads with extra parameters.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSummary;

namespace DalleVik.Portable.Services
{
    public interface IConnectedVehicleLocationService : IConnectedVehicleSummaryDataHandler
    {
        Task<List<ConnectedVehicleLocation>> GetAsync(Guid vehicleGuid);
        Task<List<ConnectedVehicleLocation>> GetAsync(IGarageable vehicle);

        Task<List<ConnectedVehicleLocation>> UpdateAndGetAsync(Guid vehicleGuid, bool getDelta = false,
            bool createMapSnapshotFile = false);
        /// <summary>
        /// Batch form of the Guid overload; results are grouped per vehicle Guid.
        /// </summary>
        Task<Dictionary<Guid, List<ConnectedVehicleLocation>>> UpdateAndGetAsync(IEnumerable<Guid> vehicleGuids, 
            bool getDelta = false, bool createMapSnapshotFile = false);
        /// <summary>
        /// Takes no vehicle argument, unlike the other UpdateAndGet overloads.
        /// </summary>
        Task<Dictionary<Guid, List<ConnectedVehicleLocation>>> UpdateAndGetAllVehiclesAsync(bool getDelta = false,
            bool createMapSnapshotFile = false);

        Task<List<ConnectedVehicleLocation>> UpdateAndGetAsync(IGarageable vehicle, bool getDelta = false,
            bool createMapSnapshotFile = false);
        Task<Dictionary<Guid, List<ConnectedVehicleLocation>>> UpdateAndGetAsync(IEnumerable<IGarageable> vehicles,
            bool getDelta = false, bool createMapSnapshotFile = false);

        /// <summary>
        /// Both stop and size are optional and default to null.
        /// </summary>
        Task<IEnumerable<ConnectedVehicleLocation>> GetVehicleLocations(string vin, DateTime start, DateTime? stop = null, int? size = null);
        /// <summary>
        /// Returns an IGarageable rather than a list of locations.
        /// </summary>
        Task<IGarageable> UpdateSnapshotWithDefault(IGarageable vehicle, bool getDelta = false);

        /// <summary>
        /// useCachedPolicy defaults to true.
        /// </summary>
        Task<bool> HasConnectedVehiclePermission(IGarageable garageMember, string permissionKey, bool useCachedPolicy = true);
        Task<bool> HasConnectedVehicleAnyPermission(IGarageable garageMember);

        /// <summary>
        /// Adds selectedVehicleVin beyond the two-parameter batch form it inherits.
        /// </summary>
        Task ApplyConnectedVehicleSummaryData(IEnumerable<ConnectedVehicleSummaryRequest> vehicleSummaryRequests,
            IEnumerable<ConnectedVehicleSummary> vehicleSummaries, string selectedVehicleVin);
        /// <summary>
        /// Adds createMapSnapshotFile beyond the two-parameter single-vehicle form it inherits.
        /// </summary>
        Task ApplyConnectedVehicleSummaryData(Vehicle vehicle, ConnectedVehicleSummary vehicleSummary,
            bool createMapSnapshotFile);
    }
}
