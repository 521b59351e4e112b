/*
 * Carries the ride planning flow type and, optionally, a planned ride to edit; both are set once
 * in the constructor, and the ride defaults to null when omitted.
 */
using DalleVik.Portable.Models.V2;

namespace DalleVik.Portable.Models.Parameters
{
    using PlannedRide = DalleVik.Portable.Models.V2.PlannedRide;
    public class SportVehiclePageModelArguments
    {
        public SportVehiclePageModelArguments(RidePlanningType type, PlannedRide plannedRideToEdit = null)
        {
            FlowType = type;
            PlannedRideToEdit = plannedRideToEdit;
        }

        public RidePlanningType FlowType { get; private set; }
        public PlannedRide PlannedRideToEdit { get; private set; }
    }
}
