/*
 * Declares the shared contract for summary-data handlers: an integer order property and two apply
 * overloads, one for a batch of requests and summaries and one for a single vehicle.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSummary;

namespace DalleVik.Portable.Services
{
    public interface IConnectedVehicleSummaryDataHandler
    {
        /// <summary>
        /// Implementers supply this integer; the interface sets no range for it.
        /// </summary>
        int ConnectedVehicleSummaryDataOrderOfOperations { get; }
        Task ApplyConnectedVehicleSummaryData(IEnumerable<ConnectedVehicleSummaryRequest> connectedVehicleSummaryRequests, IEnumerable<ConnectedVehicleSummary> vehicleSummaries);
        Task ApplyConnectedVehicleSummaryData(Vehicle vehicle, ConnectedVehicleSummary vehicleSummary);
    }
}
