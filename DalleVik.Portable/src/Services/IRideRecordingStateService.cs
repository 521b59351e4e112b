using System;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// A service that manages the current ride recordings in progress. There could be one or more.
    /// And some could be from different external devices such as ECU or BLE Motorcycle Electronics rider tracking.
    /// </summary>
    public interface IRideRecordingStateService
    {
        event EventHandler<RideRecording> SelectedCurrentRideChanged;
        /// <summary>
        /// Every ride recording in progress, possibly from several devices at once;
        /// SelectedCurrentRide picks the one the commands below act on.
        /// </summary>
        ObservableCollectionEx<RideRecording> CurrentRides { get; }
        RideRecording SelectedCurrentRide { get; set; }
        DeviceType? ActiveRecordingDeviceType { get; }
        bool IsPaused { get; }
        bool AreConnectedVehiclesAvailable { get; set; }
        bool IsShortRide { get; set; }
        string UserPreferredUnits { get; set; }

        Task PauseRecordingSelectedCurrentRide();
        Task ResumeRecordingSelectedCurrentRide();
        Task StopOrSaveSelectedCurrentRide();
        Task StopLocalRideRecording();
        /// <summary>
        /// Selects the current ride that belongs to the vehicle with this VIN.
        /// </summary>
        void SelectRideByVin(string vin);
        Task ClearSelectedRide();
        Task<bool> ShouldPromptToKeepPhoneUnpluggedDuringRideTracking();
    }
}
