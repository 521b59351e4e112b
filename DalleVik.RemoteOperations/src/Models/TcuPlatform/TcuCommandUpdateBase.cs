/*
 * Shared base for command update models. Subclasses supply the operation and command code, and
 * their parse methods fill vin, dates, state and the properties map; each of these keeps the
 * default below when the contract is not parsed.
 */
using System;
using System.Collections.Generic;
using DalleVik.RemoteOperations.Services.Platforms;

namespace DalleVik.RemoteOperations.Models.TcuPlatform
{
    public abstract class TcuCommandUpdateBase : ITcuCommandUpdate
    {
        public string Vin { get; protected set; }
        public abstract TcuSubscriptionArgs.TcuSubscriptionOperations TcuOperation { get; }
        public abstract VehicleCommandCodes CommandCode { get; }
        public DateTime? Timestamp { get;protected set; } = null;//null means unspecified
        public DateTime? ExpirationDateTime { get;protected set; } = null;//null means unspecified
        public virtual VehicleCommandStatuses State { get; protected set; } = VehicleCommandStatuses.Unknown;
        public Dictionary<string, string> AdditionalProperties { get; set; } = new Dictionary<string, string>();
    }
}
