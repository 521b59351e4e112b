/*
 * Asynchronous contract for querying the status and eligibility of remote operations and for
 * subscribing to them or unsubscribing from them, alongside a list of remote connections. Each of
 * the four operations has one overload for a single argument and one for a sequence, and all of
 * them return a Task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.RemoteOperations.Models;

namespace DalleVik.RemoteOperations.Services
{
    public interface IRemoteOperationsService
    {
        List<IRemoteOpsConnection> RemoteConnections { get; }

        /// <summary>
        /// Status and eligibility results are typed as IRemoteOpsAdditionalProp; ITcuCommandUpdate
        /// is one interface that extends it.
        /// </summary>
        Task<IEnumerable<IRemoteOpsAdditionalProp>> GetStatusOfOperations(IRemoteOpsCommandCodeArgs args);

        Task<IEnumerable<IRemoteOpsAdditionalProp>> GetStatusOfOperations(IEnumerable<IRemoteOpsCommandCodeArgs> args);

        Task<IEnumerable<IRemoteOpsAdditionalProp>> GetEligibilityOfOperations(IRemoteOpsCommandCodeArgs args);

        Task<IEnumerable<IRemoteOpsAdditionalProp>> GetEligibilityOfOperations(IEnumerable<IRemoteOpsCommandCodeArgs> args);

        Task SubscribeToOperations(IRemoteOpsSubscriptionArgs subscription);
        
        Task SubscribeToOperations(IEnumerable<IRemoteOpsSubscriptionArgs> subscriptions); 

        Task UnsubscribeFromOperations(IRemoteOpsSubscriptionArgs subscription);

        Task UnsubscribeFromOperations(IEnumerable<IRemoteOpsSubscriptionArgs> subscriptions);
    }
}
