/*
 * Extends a ride recording with the vehicle-side state of a connected ride: its source, trip id,
 * accumulated duration, status, heading and motion. Every setter skips unchanged values and
 * otherwise sets IsChanged and raises PropertyChanged, also for ActiveLengthTime when a duration
 * input changes. ActiveLengthTime adds the time elapsed since LastUpdatedDate to
 * TotalDurationSeconds, so it grows between updates. A one-second timer started by
 * ResetDurationTimer bumps DurationVersion, and that notification makes bound views read the
 * elapsed time again. The ticks continue until StopDurationTimer is called.
 */
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.ConnectedVehicle;
using System;

namespace DalleVik.Portable.Models
{
    public class ConnectedRideRecording : RideRecording
    {
        public enum ConnectedRideSourceValue
        {
            Plugin,
            TCU
        }

        /// <summary>
        /// Null whenever no ticking is active; it is created only by ResetDurationTimer.
        /// </summary>
        private System.Timers.Timer durationTimer;
        public ConnectedRideRecording() : base()
        {
            // Connected rides are recorded as vehicle rides regardless of their source.
            DeviceType = DeviceType.Vehicle;
        }

        string _vehicleName;
        public string VehicleName
        {
            get { return _vehicleName; }
            set
            {
                if (string.Equals(_vehicleName, value, StringComparison.Ordinal)) return;
                _vehicleName = value;
                IsChanged = true;
                OnPropertyChanged(nameof(VehicleName));
            }
        }

        ConnectedRideSourceValue _connectedRideSource;
        public ConnectedRideSourceValue ConnectedRideSource
        {
            get { return _connectedRideSource; }
            set
            {
                if (_connectedRideSource == value) return;
                _connectedRideSource = value;
                IsChanged = true;
                OnPropertyChanged(nameof(IsPauseEnabled));
                OnPropertyChanged(nameof(ConnectedRideSource));
            }
        }

        /// <summary>
        /// Rides from the Plugin source cannot be paused, while any other source, such as TCU, can.
        /// The ConnectedRideSource setter notifies this name because it has no field of its own.
        /// </summary>
        public bool IsPauseEnabled => ConnectedRideSource != ConnectedRideSourceValue.Plugin;

        Guid? _tripId;
        public Guid? TripId
        {
            get { return _tripId; }
            set
            {
                if (Equals(TripId, value)) return;
                _tripId = value;
                IsChanged = true;
                OnPropertyChanged(nameof(TripId));
            }
        }

        int? _totalDurationSeconds;
        public int? TotalDurationSeconds
        {
            get { return _totalDurationSeconds; }
            set
            {
                if (Equals(TotalDurationSeconds, value)) return;
                _totalDurationSeconds = value;
                IsChanged = true;
                OnPropertyChanged(nameof(ActiveLengthTime));
                OnPropertyChanged(nameof(TotalDurationSeconds));
            }
        }

        ConnectedRideResultStatuses _resultStatus;
        public ConnectedRideResultStatuses ResultStatus
        {
            get { return _resultStatus; }
            set
            {
                if (_resultStatus == value) return;
                _resultStatus = value;
                IsChanged = true;
                OnPropertyChanged(nameof(ResultStatus));
            }
        }

        DateTime? _lastUpdatedDate;
        public DateTime? LastUpdatedDate
        {
            get { return _lastUpdatedDate; }
            set
            {
                if (Equals(LastUpdatedDate, value)) return;
                _lastUpdatedDate = value;
                IsChanged = true;
                OnPropertyChanged(nameof(ActiveLengthTime));
                OnPropertyChanged(nameof(LastUpdatedDate));
            }
        }

        double? _heading;
        public double? Heading
        {
            get { return _heading; }
            set
            {
                if (Equals(Heading, value)) return;
                _heading = value;
                IsChanged = true;
                OnPropertyChanged(nameof(Heading));
            }
        }

        bool _isMoving;
        public bool IsMoving
        {
            get { return _isMoving; }
            set
            {
                if (_isMoving == value) return;
                _isMoving = value;
                IsChanged = true;
                OnPropertyChanged(nameof(IsMoving));
            }
        }

        int _durationVersion;
        public int DurationVersion
        {
            get { return _durationVersion; }
            set
            {
                if (_durationVersion == value) return;
                _durationVersion = value;
                IsChanged = true;
                OnPropertyChanged(nameof(ActiveLengthTime));
                OnPropertyChanged(nameof(DurationVersion));
            }
        }

        /// <summary>
        /// Elapsed seconds are measured against DateTime.UtcNow and truncated by the int cast. For
        /// example, TotalDurationSeconds 120 with the last update 30.7 seconds ago gives 150
        /// seconds. Without LastUpdatedDate only the stored total counts, and with neither value
        /// the result is zero.
        /// </summary>
        public override TimeSpan ActiveLengthTime
        {
            get
            {
                var durationAfterLastUpdate = 0;
                if (LastUpdatedDate != null)
                {
                    durationAfterLastUpdate = (int)DateTime.UtcNow.Subtract(LastUpdatedDate.Value).TotalSeconds;
                }
                return TimeSpan.FromSeconds((TotalDurationSeconds ?? 0) + durationAfterLastUpdate);
            }
        }

        /// <summary>
        /// Counts whole hours, not the hour component, so 26 h 5 min gives 26 here and 5 from the
        /// minutes property.
        /// </summary>
        public int ActiveTimeTotalHoursOnly => (int)ActiveLengthTime.TotalHours;
        public int ActiveTimeMinutesOnly => ActiveLengthTime.Minutes;

        public void ResetDurationTimer()
        {
            // Stopping first detaches the handler from any earlier timer, so repeated resets never
            // leave two timers incrementing the version.
            StopDurationTimer();
            durationTimer = new System.Timers.Timer();
            durationTimer.Interval = 1000;
            durationTimer.Elapsed += DurationTimer_Elapsed;
            durationTimer.Start();
        }

        public void StopDurationTimer()
        {
            if (durationTimer != null)
            {
                durationTimer.Stop();
                durationTimer.Elapsed -= DurationTimer_Elapsed;
                durationTimer = null;
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so this increment and the
        /// notifications it triggers arrive off the caller's thread. The change, and the
        /// ActiveLengthTime notification it raises, is what refreshes the displayed duration each
        /// second.
        /// </summary>
        private void DurationTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            DurationVersion++;
        }
    }
}
