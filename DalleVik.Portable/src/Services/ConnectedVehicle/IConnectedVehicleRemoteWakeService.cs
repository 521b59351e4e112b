/*
 * Declares an async request to remotely wake a vehicle by VIN, which returns the resulting remote
 * operation, and a synchronous availability check for a garageable item.
 */
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.RemoteOperations;

namespace DalleVik.Portable.Services.ConnectedVehicle
{
    public interface IConnectedVehicleRemoteWakeService
    {
        Task<RemoteOperation> RequestRemoteWakeAsync(string vin, CancellationToken cancellationToken = default(CancellationToken));

        bool IsRemoteWakeAvailable(IGarageable garageable);
    }
}
