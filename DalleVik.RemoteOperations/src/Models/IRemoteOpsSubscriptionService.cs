/*
 * Declares subscription management: parsing a contract update into Vin-bearing properties,
 * asynchronously adding or removing subscription arguments singly or in batches, and synchronously
 * dispatching a received message to subscriptions.
 */
using DalleVik.RemoteOperations.Contracts;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.RemoteOperations.Models
{
    public interface IRemoteOpsSubscriptionService
    {
        IEnumerable<IRemoteOpsAdditionalProp> ParseRemoteOpsUpdate(IVehicleRemoteOpsContract remoteOpsUpdate);

        Task AddSubscription(IRemoteOpsSubscriptionArgs subscriptionArgs);

        Task AddSubscriptions(IEnumerable<IRemoteOpsSubscriptionArgs> subscriptionArgs);

        Task RemoveSubscription(IRemoteOpsSubscriptionArgs subscriptionArgs);

        Task RemoveSubscriptions(IEnumerable<IRemoteOpsSubscriptionArgs> subscriptionArgs);

        void NotifySubscriptionsOfMessage(RemoteOpsMessageReceivedArgs args);
    }
}
