/*
 * Declares two asynchronous batch lookups that take command-code arguments per Vin. One returns
 * command status updates and the other returns command eligibilities. Both accept an optional
 * cancellation token that defaults to none.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.RemoteOperations.Contracts;
using DalleVik.RemoteOperations.Models;

namespace DalleVik.RemoteOperations.Http.Clients
{
    public interface IRemoteOperationsHttpClient
    {
        Task<IEnumerable<VehicleCommandUpdateContract>> GetRemoteOperationsStatuses(IEnumerable<IRemoteOpsCommandCodeArgs> args, CancellationToken cancellationToken = default(CancellationToken));

        Task<IEnumerable<VehicleCommandEligibilityContract>> GetRemoteOperationsEligibilities(IEnumerable<IRemoteOpsCommandCodeArgs> args, CancellationToken cancellationToken = default(CancellationToken));
    }
}
