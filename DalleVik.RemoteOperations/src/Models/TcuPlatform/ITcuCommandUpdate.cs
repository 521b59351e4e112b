/*
 * Describes an update for a vehicle command: its subscription operation, its command code, and a
 * nullable timestamp and expiration, on top of IRemoteOpsAdditionalProp.
 */
using DalleVik.RemoteOperations.Services.Platforms;
using System;

namespace DalleVik.RemoteOperations.Models.TcuPlatform
{
    public interface ITcuCommandUpdate : IRemoteOpsAdditionalProp
    {
        TcuSubscriptionArgs.TcuSubscriptionOperations TcuOperation { get; }

        VehicleCommandCodes CommandCode { get; }

        DateTime? Timestamp { get; }

        DateTime? ExpirationDateTime { get; }
    }
}
