using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// A service that can handle ride recordings while the rider is tracking their ride.
    /// => External ECU rider tracking
    /// => BLE Motorcycle Electronics Rider Tracking
    /// </summary>
    public interface IRideRecordingProcessor
    {
        /// <summary>
        /// Called with each in-progress recording, for example from an external ECU or BLE device.
        /// </summary>
        void ProcessInProgressRideRecording(RideRecording rideRecording);
    }
}
