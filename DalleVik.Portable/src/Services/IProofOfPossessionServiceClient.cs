/*
 * Declares the same two claim calls as the proof-of-possession service, with the same request and
 * response types and cancellation tokens, but no soft-error text.
 */
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models.DTOs.ConnectedVehicleApi;

namespace DalleVik.Portable.Services
{
    public interface IProofOfPossessionServiceClient
    {
        Task<ProofOfPossessionResponse> ClaimAsync(ProofOfPossessionClaimRequest request, CancellationToken cancellationToken = default);
        Task<ProofOfPossessionResponse> ClaimContinueAsync(ProofOfPossessionClaimRequest request, CancellationToken cancellationToken = default);
    }
}
