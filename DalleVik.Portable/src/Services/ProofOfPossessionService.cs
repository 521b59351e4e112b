/*
 * Wraps the proof-of-possession client and turns its claim exception into one of two service
 * exceptions the caller can act on. Both claim calls run through a shared helper that rethrows
 * only that exception type, in converted form; any other exception passes through unchanged. It
 * also produces the user-facing text for a soft claim error, worded for a bike or a vehicle
 * depending on the app SKU.
 */
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Exceptions.ProofOfPossession;
using DalleVik.Portable.Exceptions.ServiceClientExceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.DTOs.ConnectedVehicleApi;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public class ProofOfPossessionService : IProofOfPossessionService
    {
        /// <summary>
        /// Evaluated on every access. The IND SKU gives the lowercased bike resource string; any
        /// other SKU gives the lowercased vehicle string.
        /// </summary>
        public string VehicleType => AppConfig.AppSku == AppSku.IND ? StringResources.Bike.ToLower() : StringResources.Vehicle.ToLower();

        private readonly IProofOfPossessionServiceClient proofOfPossessionServiceClient;


        public ProofOfPossessionService(IProofOfPossessionServiceClient proofOfPossessionServiceClient)
        {
            this.proofOfPossessionServiceClient = proofOfPossessionServiceClient;
        }

        public Task<ProofOfPossessionResponse> ClaimAsync(ProofOfPossessionClaimRequest request, CancellationToken cancellationToken = default)
        {
            return this.HandleKnownExceptionsAsync(() => proofOfPossessionServiceClient.ClaimAsync(request, cancellationToken));
        }

        public Task<ProofOfPossessionResponse> ClaimContinueAsync(ProofOfPossessionClaimRequest request, CancellationToken cancellationToken = default)
        {
           return this.HandleKnownExceptionsAsync(() => proofOfPossessionServiceClient.ClaimContinueAsync(request, cancellationToken));
        }

        public string GetSoftErrorText(ProofOfPossessionClaimErrorServiceException claimException)
        {
            return claimException.FailureCode.GetPoPErrorText(false, VehicleType);
        }

        /// <summary>
        /// The delegate is invoked inside the try, so exceptions thrown while starting the call and
        /// while awaiting it are both converted.
        /// </summary>
        private async Task<T> HandleKnownExceptionsAsync<T>(Func<Task<T>> taskFunc)
        {
            try
            {
                return await taskFunc();
            }
            catch (ProofOfPossessionClaimServiceClientException ex)
            {
                throw ToServiceException(ex);
            }
        }

        /// <summary>
        /// A claim marked for cancellation, or one with no failure code, becomes a terminated
        /// exception that keeps the cancel flag. Otherwise it becomes an error exception with the
        /// code and a false cancel flag, which is the case GetSoftErrorText turns into text.
        /// </summary>
        private DalleVikServiceExceptionBase ToServiceException(ProofOfPossessionClaimServiceClientException popcsce)
        {
            if (popcsce.ShouldCancelPoP || string.IsNullOrEmpty(popcsce?.FailureCode))
            {
                return new ProofOfPossessionClaimTerminatedServiceException(popcsce.FailureCode, popcsce.Message, popcsce.ShouldCancelPoP);
            }
            else
            {
                return new ProofOfPossessionClaimErrorServiceException(popcsce.FailureCode, popcsce.Message, false);
            }
        }
    }
}
