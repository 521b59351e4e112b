/*
 * Message wrapping one planned ride; the alias pins PlannedRide to the V2 model type, and the
 * value is set only at construction.
 */
using DalleVik.Portable.Models.V2;

namespace DalleVik.Portable.Models.Messages
{
    using PlannedRide = DalleVik.Portable.Models.V2.PlannedRide;
    public class ShowInProgressPlannedRideMessage
    {
        public PlannedRide PlannedRide { get; private set; }

        public ShowInProgressPlannedRideMessage(PlannedRide plannedRide)
        {
            PlannedRide = plannedRide;
        }
    }
}
