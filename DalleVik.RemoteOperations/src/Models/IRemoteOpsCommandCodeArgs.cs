/*
 * Pairs one Vin with the command codes passed to the HTTP lookups.
 */
using System.Collections.Generic;

namespace DalleVik.RemoteOperations.Models
{
    public interface IRemoteOpsCommandCodeArgs
    {
        string Vin { get; }

        IEnumerable<VehicleCommandCodes> CommandCodes { get; }
    }
}
