/*
 * Reasons a vehicle command can fail. Values come from declaration order, so Unknown is 0 and None
 * is 1. Inserting or reordering a member changes the number of every member after it, so new
 * reasons belong at the end.
 */
namespace DalleVik.RemoteOperations.Models
{
    public enum VehicleCommandFailureReasons
    {
        Unknown,
        None,
        InvalidData,
        SendCommandCallFailed,
        GetConnectedDevicesFailed,
        InvalidConnectedDevices,
        GetKeyOnStateFailed,
        InvalidKeyOnState,
        RemoteOperationProcessorFailed,
        ExternalProviderFailed,
        ModemNotFound,
        ModelIpNotFound,
        RemoteWakeJwtNotGenerated,
        NotEligible,
        SetProcessedOnDeviceDataFailed,
        Deduplicated,
        LowBattery,
        RemoteWakeJwtFailureOnVehicle,
        VehicleWakeUpFailure,
        CommandStartTimeInFuture,
        NoGpsLock,
        OverriddenOnVehicle,
        ServerNotAvailable
    }
}
