/*
 * Builds a ConnectedRideRecording from a ride DTO that adds vehicle and trip fields. The base
 * conversion first makes a plain RideRecording. Its settable properties are then copied by
 * reflection into the new connected recording, and the connected-only fields are set last.
 */
using System;
using System.Linq;
using DalleVik.Portable.Services.ConnectedVehicle;

namespace DalleVik.Portable.Models
{
    /// <summary>A ride the connected vehicle records, as the connected vehicle service sends it.</summary>
    public class ConnectedRideRecordingDto : RideRecordingDto
    {
        public string VehicleName { get; set; }
        public ConnectedRideRecording.ConnectedRideSourceValue ConnectedRideSource { get; set; }
        public Guid? TripId { get; set; }
        public int? TotalDurationSeconds { get; set; }
        public ConnectedRideResultStatuses ResultStatus { get; set; }
        public DateTime? LastUpdatedDate { get; set; }
        public double? Heading { get; set; }
        public bool IsMoving { get; set; }

        /// <summary>The ride recording's own members are carried over from ConvertToRideRecording.</summary>
        public ConnectedRideRecording ConvertToConnectedRideRecording()
        {
            var ride = new ConnectedRideRecording();
            var recording = ConvertToRideRecording();
            // Copies every property declared on RideRecording that has a getter and setter and no
            // index, so a property added there flows across without editing this method. SetValue
            // needs ride to be a RideRecording, or it throws.
            foreach (var property in typeof(RideRecording).GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                property.SetValue(ride, property.GetValue(recording));
            }

            // Set after the copy, so these values override any same-named ones the copy carried.
            ride.VehicleName = VehicleName;
            ride.ConnectedRideSource = ConnectedRideSource;
            ride.TripId = TripId;
            ride.TotalDurationSeconds = TotalDurationSeconds;
            ride.ResultStatus = ResultStatus;
            ride.LastUpdatedDate = LastUpdatedDate;
            ride.Heading = Heading;
            ride.IsMoving = IsMoving;
            return ride;
        }
    }
}
