/*
 * Carries the ride type selected for ride planning, fixed at construction.
 */
namespace DalleVik.Portable.Models.Parameters
{
    public class RidePlanningModelArguments
    {
        public RidePlanningModelArguments(AppSku rideType)
        {
            SelectedRideType = rideType;
        }

        public AppSku SelectedRideType { get; private set; }
    }
}
