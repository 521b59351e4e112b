/*
 * Declares a client that posts vehicle summary requests, either one at a time or as a batch, and
 * returns summaries. Both overloads accept an optional CancellationTokenSource.
 */
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSummary;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services.ConnectedVehicle
{
    public interface IConnectedVehicleSummaryServiceClient
    {
        Task<ConnectedVehicleSummary> Post(ConnectedVehicleSummaryRequest vehicleSummaryRequest, System.Threading.CancellationTokenSource tokenSource = null);
        Task<IEnumerable<ConnectedVehicleSummary>> Post(IEnumerable<ConnectedVehicleSummaryRequest> vehicleSummaryRequests, System.Threading.CancellationTokenSource tokenSource = null);
    }
}
