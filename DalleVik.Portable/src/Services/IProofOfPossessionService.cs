/*
 * Proof-of-possession contract in which ClaimAsync and ClaimContinueAsync share one request type
 * and one response type. GetSoftErrorText turns a ProofOfPossessionClaimErrorServiceException into
 * a string.
 */
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Exceptions.ProofOfPossession;
using DalleVik.Portable.Models.DTOs.ConnectedVehicleApi;

namespace DalleVik.Portable.Services
{
    public interface IProofOfPossessionService
    {
        Task<ProofOfPossessionResponse> ClaimAsync(ProofOfPossessionClaimRequest request, CancellationToken cancellationToken = default);
        Task<ProofOfPossessionResponse> ClaimContinueAsync(ProofOfPossessionClaimRequest request, CancellationToken cancellationToken = default);
        string GetSoftErrorText(ProofOfPossessionClaimErrorServiceException claimException);
    }
}
