/*
 * Three lower-case action words, abort, continue and unknown, held as string constants.
 * UknownAction keeps that spelling.
 */
namespace DalleVik.Portable.Models.ConnectedVehicle.ProofOfPossession
{
    public static class ProofOfPossessionFailureActionConsts
    {
        public const string AbortAction = "abort";
        public const string ContinueAction = "continue";
        public const string UknownAction = "unknown";
    }
}
