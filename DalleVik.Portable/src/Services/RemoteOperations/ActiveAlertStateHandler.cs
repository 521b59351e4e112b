/*
 * Lets the active alert state service run wherever summary data handlers are run. It holds one
 * injected service and passes the ordering value and each apply call straight through to it, with
 * no state or logic of its own.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSummary;

namespace DalleVik.Portable.Services.RemoteOperations
{
    /// <summary>
    /// Adapter that exposes the active alert state service as a summary data handler. The ordering
    /// value and both apply calls are forwarded to that service.
    /// </summary>
    public class ActiveAlertStateHandler : IConnectedVehicleSummaryDataHandler
    {
        private readonly IActiveAlertStateService activeAlertStateService;

        /// <summary>
        /// Evaluated on each access rather than stored at construction.
        /// </summary>
        public int ConnectedVehicleSummaryDataOrderOfOperations => this.activeAlertStateService.ConnectedVehicleSummaryDataOrderOfOperations;

        public ActiveAlertStateHandler(IActiveAlertStateService activeAlertStateService)
        {
            // There is no null check, so a null service fails only when a member is first used.
            this.activeAlertStateService = activeAlertStateService;
        }

        /// <summary>
        /// The service's own task is returned without awaiting, so its completion and any fault
        /// reach the caller unchanged.
        /// </summary>
        public Task ApplyConnectedVehicleSummaryData(IEnumerable<ConnectedVehicleSummaryRequest> connectedVehicleSummaryRequests, IEnumerable<ConnectedVehicleSummary> vehicleSummaries)
        {
            return activeAlertStateService.
                ApplyConnectedVehicleSummaryData(connectedVehicleSummaryRequests, vehicleSummaries);
        }

        public Task ApplyConnectedVehicleSummaryData(Vehicle vehicle, ConnectedVehicleSummary vehicleSummary)
        {
            return activeAlertStateService.
                ApplyConnectedVehicleSummaryData(vehicle, vehicleSummary);
        }
    }
}
