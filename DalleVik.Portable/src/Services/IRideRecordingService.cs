/*
 * Ride recording contract that exposes the active RideRecording and three state flags. It declares
 * PropertyChanged directly and does not extend INotifyPropertyChanged. Starting, pausing,
 * resuming, stopping and repairing are async, while live updates switch on and off synchronously.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public interface IRideRecordingService
    {
        event PropertyChangedEventHandler PropertyChanged;
        RideRecording ActiveRide { get; }
        bool IsRecordingReady { get; }
        bool IsRecording { get; }
        bool IsPaused { get; }

        Task Initialize();
        Task<bool> ShouldPromptToKeepPhoneUnpluggedDuringRideTracking();
        Task StartRecording();
        Task ResumeRecording();
        Task RepairAbortedRecording(Guid rideGuid, bool shouldResumeRide);
        Task StopRecording();
        Task StopRecordingFromBackground();
        Task PauseRecording();
        void StartRideRecordingLiveUpdates();
        void StopRideRecordingLiveUpdates();
        Task EnsureRecordingAvailable();
    }
}
