/*
 * Ignition security settings status values as string constants: unknown, locked or unlocked, or a
 * feature that is disabled or not available.
 */
namespace DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity
{
    public static class VehicleIgnitionSecuritySettingsStatusConsts
    {
        public const string Unknown = "unknown";
        public const string Locked = "locked";
        public const string Unlocked = "unlocked";
        public const string FeatureDisabled = "featureDisabled";
        public const string FeatureNotAvailable = "featureNotAvailable";
    }
}
