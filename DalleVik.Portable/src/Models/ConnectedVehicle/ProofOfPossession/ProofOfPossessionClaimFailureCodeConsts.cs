/*
 * Gathers failure codes for proof-of-possession claims as string constants. Apart from Unknown,
 * each value is spelled exactly like its member name in PascalCase, so the name and the stored
 * text read the same.
 */
namespace DalleVik.Portable.Models.ConnectedVehicle.ProofOfPossession
{
    public static class ProofOfPossessionClaimFailureCodeConsts
    {
        /// <summary>
        /// This is the only lower-case value here, spelled like the Unknown constants in the action
        /// and remote operation classes rather than following the PascalCase pattern of the other
        /// codes.
        /// </summary>
        public const string Unknown = "unknown";
        public const string VehicleLocationNotFound = "VehicleLocationNotFound";
        public const string UserNotCloseToVehicle = "UserNotCloseToVehicle";
        public const string VehicleLocationNotCurrent = "VehicleLocationNotCurrent";
        public const string VehicleCharging = "VehicleCharging";
        public const string VehicleNotUnlocked = "VehicleNotUnlocked";
        public const string DeviceNotUnlocked = "DeviceNotUnlocked";
        public const string VehicleTelemetryNotFound = "VehicleTelemetryNotFound";
        public const string VehicleTelemetryNotCurrent = "VehicleTelemetryNotCurrent";
        public const string VehicleNotReporting = "VehicleNotReporting";
        public const string EnablePrivacySettingsFailedAndRetrying = "EnablePrivacySettingsFailedAndRetrying";
        public const string LockNotAcquired = "LockNotAcquired";
        public const string ProcessNotFound = "ProcessNotFound";
        public const string ProcessNotReadyToBeCompleted = "ProcessNotReadyToBeCompleted";
        public const string UserNotAuthorized = "UserNotAuthorized";
        public const string DeviceOperationInProgress = "DeviceOperationInProgress";
        public const string UserProfileNotFound = "UserProfileNotFound";
        public const string VehiclePolicyNotCreated = "VehiclePolicyNotCreated";
        public const string VehiclePolicyNotApproved = "VehiclePolicyNotApproved";
        /// <summary>
        /// OwnershipClaimFailureMessageConsts has no member of this name, nor any for Unknown,
        /// DeviceNotUnlocked or VehicleTelemetryNotFound, so a lookup by name from code to message
        /// finds no text for these.
        /// </summary>
        public const string ExternalServiceCallFailed = "ExternalServiceCallFailed";
        public const string DeviceNotEligible = "DeviceNotEligible";
        public const string PrivacySettingsReapplied = "PrivacySettingsReapplied";
    }
}
