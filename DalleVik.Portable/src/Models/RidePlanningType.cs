/*
 * Ride planning modes: map tools, plan ride, or both.
 */
namespace DalleVik.Portable.Models
{
    public enum RidePlanningType
    {
        MapTools,
        PlanRide,
        Both
    }
}
