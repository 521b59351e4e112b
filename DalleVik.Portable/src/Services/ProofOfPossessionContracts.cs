using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// A claim of a vehicle by a rider standing near it; ProcessId ties the continue steps to the claim started first.
    /// </summary>
    public class ProofOfPossessionClaimRequest
    {
        public string Vin { get; set; }
        public PositionDetail UserLocation { get; set; }
        public string ProcessId { get; set; }
    }

    public class ProofOfPossessionClaimDTO
    {
        public string VIN { get; set; }
    }

    /// <summary>
    /// The server's answer to a claim step; a failure names its reason, message and action ("abort" ends the claim).
    /// </summary>
    public class ProofOfPossessionResponse
    {
        public string ProcessId { get; set; }
        public int CurrentStep { get; set; }
        public string FailureReason { get; set; }
        public string FailureMessage { get; set; }
        public string FailureAction { get; set; }
    }
}
