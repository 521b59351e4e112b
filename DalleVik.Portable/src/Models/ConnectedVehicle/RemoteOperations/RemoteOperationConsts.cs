/*
 * Groups remote vehicle operation string constants into nested static classes by topic: property
 * keys, external providers, failure reasons, priorities, statuses and operation codes. Nothing is
 * computed. Every value is a compile-time literal, so members can serve as switch cases and
 * attribute arguments.
 */
namespace DalleVik.Portable.Models.ConnectedVehicle.RemoteOperations
{
    public static class RemoteOperationConsts
    {
        public static class AdditionalProperties
        {
            /// <summary>
            /// Key names for an operation's extra properties, written in camelCase like the status
            /// and failure reason values.
            /// </summary>
            public const string Enable = "enable";
            public const string Status = "status";
            public const string FailureReason = "failureReason";
            public const string LocationServicesDisabled = "locationServicesDisabled";
            public const string TelemetryDisabled = "telemetryDisabled";
        }

        public static class ExternalProvider
        {
            public const string Talvitra = "talvitra";
            public const string TCU = "tcu";
        }

        public static class FailureReason
        {
            /// <summary>
            /// None is a separate value from Unknown, so "no failure" can be told apart from a
            /// failure whose cause is not known.
            /// </summary>
            public const string None = "none";
            public const string Unknown = "unknown";
            public const string InvalidData = "invalidData";
            public const string SendCommandCallFailed = "sendCommandCallFailed";
            public const string GetConnectedDevicesFailed = "getConnectedDevicesFailed";
            public const string InvalidConnectedDevices = "invalidConnectedDevices";
            public const string GetKeyOnStateFailed = "getKeyOnStateFailed";
            public const string InvalidKeyOnState = "invalidKeyOnState";
            public const string RemoteOperationProcessorFailed = "remoteOperationProcessorFailed";
            public const string ExternalProviderFailed = "externalProviderFailed";
        }

        public static class Priority
        {
            public const string Unknown = "unknown";
            /// <summary>
            /// constant string for ASAP
            /// </summary>
            public const string ASAP = "asap";
            /// <summary>
            /// Constant string for High
            /// </summary>
            public const string High = "high";
            /// <summary>
            /// Constant string for Medium
            /// </summary>
            public const string Medium = "medium";
            /// <summary>
            /// Constant string for Low
            /// </summary>
            public const string Low = "low";
        }

        public static class Status
        {
            public const string Unknown = "unknown";
            public const string SentToVehicle = "sentToVehicle";
            public const string PendingKeyOn = "pendingKeyOn";
            public const string Pending = "pending";
            public const string Processing = "processing";
            public const string Success = "success";
            public const string Failed = "failed";
            public const string NotPermitted = "notPermitted";
            public const string NotSupported = "notSupported";
            public const string TimeOut = "timeOut";
            public const string Cancelled = "cancelled";
            public const string ProcessedOnDevice = "processedOnDevice";
            /// <summary>
            /// A literal, comma-separated list with no spaces that names five statuses in
            /// PascalCase. It is not built from the camelCase constants above, so adding or
            /// renaming a status leaves it unchanged.
            /// </summary>
            public const string QueryString = "Pending,PendingKeyOn,SentToVehicle,Processing,ProcessedOnDevice";
        }

        /// <summary>
        /// Codes are strings, not numbers, so leading zeros survive. RemoteWake stays "0023",
        /// whereas parsing it as an integer would yield 23, which no longer equals the constant.
        /// </summary>
        public static class Code
        {
            public const string RemoteIgnitionLock = "4003";
            public const string RemotePrivacySettings = "3001";
            public const string RemoteWake = "0023";
            public const string RemoteLocation = "0022";
            public const string RemoteTelemetry = "0021";
        }
    }
}
