/*
 * Pairs one ride recording with its list of position details so both move as one unit, as the ride
 * synchronizer does when sending rides to and receiving them from the ride service.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    public class RideRecordingWithPositionDetails
    {
        public RideRecordingWithPositionDetails ()
        {
        }
        
        /// <summary>
        /// Stores the given references as they are, without copying the list or checking for null.
        /// </summary>
        public RideRecordingWithPositionDetails (RideRecording rideRecording, List<PositionDetail> positionDetail)
        {
            RideRecording = rideRecording;
            PositionDetails = positionDetail;
        }

        RideRecording rideRecording;

        public RideRecording RideRecording {
            get { return rideRecording; }
            set { rideRecording = value; }
        }

        List<PositionDetail> positionDetails;

        public List<PositionDetail> PositionDetails {
            get { return positionDetails; }
            set { positionDetails = value; }
        }
    }
}
