/*
 * Holds five camelCase ignition security status strings as constants, from unknown through locked
 * and unlocked to two feature-unavailable states.
 */
namespace DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity
{
    public static class IgnitionSecurityStatusConsts
    {
        public const string Unknown = "unknown";
        public const string Locked = "locked";
        public const string Unlocked = "unlocked";
        public const string FeatureDisabled = "featureDisabled";
        public const string FeatureNotAvailable = "featureNotAvailable";
    }
}
