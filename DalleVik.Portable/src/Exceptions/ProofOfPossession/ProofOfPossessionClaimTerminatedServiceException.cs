/*
 * Service exception for a terminated claim. Besides a failure code and a cancel flag, it turns the
 * service's failure message into localized display text. The constructor passes the message to the
 * base as Message and then runs GetTerminationErrorText once, storing the result in
 * TerminationErrorText. The mapping is a chain of exact, case-insensitive ordinal comparisons
 * against known service messages. Each message is tied to one StringResources entry, and a
 * catch-all covers anything else.
 */
namespace DalleVik.Portable.Exceptions.ProofOfPossession
{
    public class ProofOfPossessionClaimTerminatedServiceException : DalleVikServiceExceptionBase
    {
        public string FailureCode { get; }

        public bool ShouldCancelPoP { get; }

        /// <summary>
        /// Set once in the constructor from failureMessage and never recomputed.
        /// </summary>
        public string TerminationErrorText { get; }

        /// <summary>
        /// failureReason becomes FailureCode, and failureMessage feeds both Message and
        /// TerminationErrorText. failureMessage must not be null, because GetTerminationErrorText
        /// calls Equals on it.
        /// </summary>
        public ProofOfPossessionClaimTerminatedServiceException(string failureReason, string failureMessage, bool shouldCancelPoP = false)
            : base(failureMessage)
        {
            FailureCode = failureReason;
            ShouldCancelPoP = shouldCancelPoP;

            TerminationErrorText = GetTerminationErrorText(failureMessage);
        }

        /// <summary>
        /// Matching is ordinal and ignores only case, so spacing and punctuation must match
        /// exactly. For example, "DEVICE IS NOT ELIGIBLE." maps to the not-eligible text, but
        /// "Device is not eligible" without the period falls through to the unknown-message text.
        /// Some known messages end in a period and some do not, so check each literal when adding
        /// or editing one. All literals differ, so the order of the branches does not change the
        /// result.
        /// </summary>
        private string GetTerminationErrorText(string failureMessage)
        {
            string returnString;

            if (failureMessage.Equals("Device is not eligible.", System.StringComparison.OrdinalIgnoreCase))
            {
                returnString = StringResources.PoPTerminationErrorTextDeviceNotEligible;
            }
            else if (failureMessage.Equals("Enabling Privacy Settings Failed and Retrying", System.StringComparison.OrdinalIgnoreCase))
            {
                returnString = StringResources.PoPTerminationErrorTextEnablePrivacySettingsFailedAndRetrying;
            }
            else if (failureMessage.Equals("Lock Not Acquired", System.StringComparison.OrdinalIgnoreCase))
            {
                returnString = StringResources.PoPTerminationErrorTextLockNotAcquired;
            }
            else if (failureMessage.Equals("Operation was in progress.", System.StringComparison.OrdinalIgnoreCase))
            {
                returnString = StringResources.PoPTerminationErrorTextOperationInProgress;
            }
            else if (failureMessage.Equals("Unable to check if an Operation was in progress.", System.StringComparison.OrdinalIgnoreCase))
            {
                returnString = StringResources.PoPTerminationErrorTextOperationInProgressFailed;
            }
            else if (failureMessage.Equals("Privacy Settings Reapplied", System.StringComparison.OrdinalIgnoreCase))
            {
                returnString = StringResources.PoPTerminationErrorTextPrivacySettingsReapplied;
            }
            else if (failureMessage.Equals("Process was not found.", System.StringComparison.OrdinalIgnoreCase))
            {
                returnString = StringResources.PoPTerminationErrorTextProcessNotFound;
            }
            else if (failureMessage.Equals("The process was not ready to be completed.", System.StringComparison.OrdinalIgnoreCase))
            {
                returnString = StringResources.PoPTerminationErrorTextProcessNotReadyToBeCompleted;
            }
            else if (failureMessage.Equals("Unable to acquire an RCS token.", System.StringComparison.OrdinalIgnoreCase))
            {
                returnString = StringResources.PoPTerminationErrorTextUnableToAcquireRcsToken;
            }
            else if (failureMessage.Equals("User was not authorized.", System.StringComparison.OrdinalIgnoreCase))
            {
                returnString = StringResources.PoPTerminationErrorTextUserNotAuthorized;
            }
            else if (failureMessage.Equals("User is not close to vehicle.", System.StringComparison.OrdinalIgnoreCase))
            {
                returnString = StringResources.PoPTerminationErrorTextUserNotCloseToVehicle;
            }
            else if (failureMessage.Equals("User was not found.", System.StringComparison.OrdinalIgnoreCase))
            {
                returnString = StringResources.PoPTerminationErrorTextUserProfileNotFound;
            }
            else if (failureMessage.Equals("Vehicle is charging.", System.StringComparison.OrdinalIgnoreCase))
            {
                returnString = StringResources.PoPTerminationErrorTextVehicleIsCharging;
            }
            else if (failureMessage.Equals("Vehicle location was not current.", System.StringComparison.OrdinalIgnoreCase))
            {
                returnString = StringResources.PoPTerminationErrorTextVehicleLocationNotCurrent;
            }
            else if (failureMessage.Equals("Vehicle location not found.", System.StringComparison.OrdinalIgnoreCase))
            {
                returnString = StringResources.PoPTerminationErrorTextVehicleLocationNotFound;
            }
            else if (failureMessage.Equals("Vehicle not reporting", System.StringComparison.OrdinalIgnoreCase))
            {
                returnString = StringResources.PoPTerminationErrorTextVehicleNotReporting;
            }
            else if (failureMessage.Equals("Vehicle is not unlocked.", System.StringComparison.OrdinalIgnoreCase))
            {
                returnString = StringResources.PoPTerminationErrorTextVehicleNotUnlocked;
            }
            else if (failureMessage.Equals("Vehicle Policy was not approved.", System.StringComparison.OrdinalIgnoreCase))
            {
                returnString = StringResources.PoPTerminationErrorTextVehiclePolicyNotApproved;
            }
            else if (failureMessage.Equals("Vehicle Policy was not created.", System.StringComparison.OrdinalIgnoreCase))
            {
                returnString = StringResources.PoPTerminationErrorTextVehiclePolicyNotCreated;
            }
            else if (failureMessage.Equals("Vehicle telemetry not current", System.StringComparison.OrdinalIgnoreCase))
            {
                returnString = StringResources.PoPTerminationErrorTextVehicleTelemetryNotCurrent;
            }
            else
            {
                // Any message not listed above, including an empty string, gets the generic
                // unknown-message text rather than an empty one.
                returnString = StringResources.PoPTerminationErrorTextUnknownMessage;
            }

            return returnString;
        }
    }
}
