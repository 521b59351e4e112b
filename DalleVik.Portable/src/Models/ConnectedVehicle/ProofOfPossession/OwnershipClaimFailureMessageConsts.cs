/*
 * Holds readable failure sentences for ownership claims as compile-time string constants in one
 * static class with no state or behaviour. Its names only partly match
 * ProofOfPossessionClaimFailureCodeConsts. For example, OperationInProgress here sits beside
 * DeviceOperationInProgress there, and UnableToAcquireRcsToken has no code of the same name.
 */
namespace DalleVik.Portable.Models.ConnectedVehicle.ProofOfPossession
{
    public static class OwnershipClaimFailureMessageConsts
    {
        public const string ProcessNotFound = "Process was not found.";
        public const string ProcessNotReadyToBeCompleted = "The process was not ready to be completed.";
        public const string VehicleLocationNotFound = "Vehicle location not found.";
        public const string VehicleLocationNotCurrent = "Vehicle location was not current.";
        public const string OperationInProgress = "Operation was in progress.";
        /// <summary>
        /// Differs from OperationInProgress: this text reports that the check itself could not be
        /// made, not that an operation was found.
        /// </summary>
        public const string OperationInProgressFailed = "Unable to check if an Operation was in progress.";
        public const string UserNotCloseToVehicle = "User is not close to vehicle.";
        public const string UserProfileNotFound = "User was not found.";
        public const string UserNotAuthorized = "User was not authorized.";
        public const string VehiclePolicyNotCreated = "Vehicle Policy was not created.";
        public const string VehiclePolicyNotApproved = "Vehicle Policy was not approved.";
        public const string UnableToAcquireRcsToken = "Unable to acquire an RCS token.";
        public const string VehicleIsCharging = "Vehicle is charging.";
        public const string DeviceNotEligible = "Device is not eligible.";
        public const string VehicleNotUnlocked = "Vehicle is not unlocked.";
        /// <summary>
        /// From here down the sentences have no final period, unlike those above, so any exact text
        /// comparison must use them as written.
        /// </summary>
        public const string VehicleTelemetryNotCurrent = "Vehicle telemetry not current";
        public const string VehicleNotReporting = "Vehicle not reporting";
        public const string EnablePrivacySettingsFailedAndRetrying = "Enabling Privacy Settings Failed and Retrying";
        public const string PrivacySettingsReapplied = "Privacy Settings Reapplied";
        public const string LockNotAcquired = "Lock Not Acquired";
    }
}
