/*
 * Pairs a mutable list of topics with the handler given their messages.
 */
using DalleVik.RemoteOperations.Models;
using System.Collections.Generic;

namespace DalleVik.RemoteOperations.Models
{
    public interface IRemoteOpsSubscriptionArgs
    {
        List<RemoteOpsTopic> Topics { get; }

        IRemoteOpsMessageHandler OperationMessageHandler { get; }
    }
}
