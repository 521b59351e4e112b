namespace DalleVik.Portable.Models
{
    /// <summary>
    /// Error codes for connected vehicles' Tire Pressure values
    /// </summary>
    public enum TirePressureErrorCodes
    {
        /// <summary>
        /// Indicates values usually visible on dashboard unavailable
        /// to ZeusAPI
        /// </summary>
        NotYetAvailable = 1020,
        /// <summary>
        /// Sensor faults use 1019 and unavailable readings use 1020. Codes are checked before a
        /// reading is shown as pressure.
        /// </summary>
        SensorError = 1019
    }
}
