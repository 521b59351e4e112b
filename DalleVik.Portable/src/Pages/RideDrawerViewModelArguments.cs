using System;

namespace DalleVik.Portable.Pages
{
    public class RideDrawerViewModelArguments
    {
        /// <summary>
        /// Without arguments, RideGuid stays Guid.Empty and JustTrackedThisRide stays false.
        /// Callers must set both before use.
        /// </summary>
        public RideDrawerViewModelArguments()
        {
        }

        public RideDrawerViewModelArguments(Guid rideGuid, bool justTrackedThisRide)
        {
            RideGuid = rideGuid;
            JustTrackedThisRide = justTrackedThisRide;
        }

        public Guid RideGuid { get; set; }

        /// <summary>
        /// Indicates that this ride was just tracked.  This can have a side effect on if the ride summary page attempts to show
        /// </summary>
        public bool JustTrackedThisRide { get; set; }
    }
}
