/*
 * Contract for deleting a vehicle's owner by VIN, returning an OwnerGrantContract, with optional
 * cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using RoleService.Contracts;

namespace DalleVik.Portable.Services
{
    public interface IDeactivateRideCommandPlusService
    {
        Task<OwnerGrantContract> DeleteOwnerAsync(string vin, CancellationToken cancellationToken = default);
    }
}
