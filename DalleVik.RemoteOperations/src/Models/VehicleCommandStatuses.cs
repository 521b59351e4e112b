namespace DalleVik.RemoteOperations.Models
{
    /// <summary>
    /// Vehicle processing order.
    /// </summary>
    public enum VehicleCommandStatuses
    {
        /// <summary>
        /// Order status is not provided or unknown
        /// </summary>
        Unknown,

        /// <summary>
        /// Order did not reach the vehicle due to a pending KeyOn.
        /// </summary>
        PendingKeyOn,

        /// <summary>
        /// Order has been sent to the vehicle
        /// </summary>
        SentToVehicle,

        /// <summary>
        /// Order is waiting to be processed.
        /// </summary>
        Pending,

        /// <summary>
        /// Order received by device and is being processed. Pending result from device.
        /// </summary>
        Processing,

        /// <summary>
        /// Order received by device. That does not mean that it was processed successfully.
        /// </summary>
        ProcessedOnDevice,

        /// <summary>
        /// Order complete successfully.
        /// </summary>
        Success,

        /// <summary>
        /// Order complete with failure.
        /// </summary>
        Failed,

        /// <summary>
        /// Order is not supported.
        /// </summary>
        NotSupported,

        /// <summary>
        /// Not permitted (device disabled request)
        /// </summary>
        NotPermitted,

        /// <summary>
        /// Operation timed out.
        /// </summary>
        Timeout,

        /// <summary>
        /// When in Processing status.
        /// Order did not completed processing within expected time.
        /// </summary>
        ExecutionTimeout,

        /// <summary>
        /// Considered final status.
        /// Order stopped running.
        /// Have been replaced with another order with the same provider reference id and VDKey.
        /// </summary>
        Cancelled,

        Received,
        VehicleNotTeleconnected,
        UnAcknowledged,
    }
}
