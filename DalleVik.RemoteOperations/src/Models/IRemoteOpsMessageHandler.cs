/*
 * Declares a handler identified by an operation key. It processes received messages together with
 * their subscription arguments, and handles command updates either singly or in batches.
 */
using DalleVik.RemoteOperations.Models.TcuPlatform;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.RemoteOperations.Models
{
    public interface IRemoteOpsMessageHandler
    {
        string OperationKey { get; }

        Task ProcessMessage<T>(RemoteOpsMessageReceivedArgs message, T subscriptionArgs)
            where T : IRemoteOpsSubscriptionArgs;

        Task ProcessCommandUpdate(IEnumerable<ITcuCommandUpdate> commandUpdates);

        Task ProcessCommandUpdate(ITcuCommandUpdate commandUpdate);
    }
}
