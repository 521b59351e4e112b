/*
 * Service-client exception for a failed claim. The reason argument is stored as FailureCode, the
 * message becomes Message, and ShouldCancelPoP defaults to false.
 */
namespace DalleVik.Portable.Exceptions.ServiceClientExceptions
{
    public class ProofOfPossessionClaimServiceClientException : ServiceClientBaseException
    {
        public string FailureCode { get; }

        public bool ShouldCancelPoP { get; }

        public ProofOfPossessionClaimServiceClientException(string failureReason, string failureMessage, bool shouldCancelPoP = false)
            : base(failureMessage)
        {
            FailureCode = failureReason;
            ShouldCancelPoP = shouldCancelPoP;
        }
    }
}
