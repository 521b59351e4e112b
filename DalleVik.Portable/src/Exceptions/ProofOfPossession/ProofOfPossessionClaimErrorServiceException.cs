/*
 * Service exception for a failed claim. The reason argument is stored as FailureCode, the message
 * becomes Message, and ShouldCancelPoP defaults to false.
 */
namespace DalleVik.Portable.Exceptions.ProofOfPossession
{
    public class ProofOfPossessionClaimErrorServiceException : DalleVikServiceExceptionBase
    {
        public string FailureCode { get; }

        public bool ShouldCancelPoP { get; }

        public ProofOfPossessionClaimErrorServiceException(string failureReason, string failureMessage, bool shouldCancelPoP = false)
            : base(failureMessage)
        {
            FailureCode = failureReason;
            ShouldCancelPoP = shouldCancelPoP;
        }
    }
}
