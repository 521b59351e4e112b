/*
 * Client contract with the same DeleteOwnerAsync signature as the service, taking a VIN and
 * optional token.
 */
using System.Threading;
using System.Threading.Tasks;
using RoleService.Contracts;

namespace DalleVik.Portable.Services
{
    public interface IDeactivateRideCommandPlusServiceClient
    {
        Task<OwnerGrantContract> DeleteOwnerAsync(string vin, CancellationToken cancellationToken = default);
    }
}
