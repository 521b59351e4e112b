/*
 * Guest page kinds, one for each app feature area.
 */
namespace DalleVik.Portable.PageModels
{
    public enum GuestPageType
    {
        GroupRide,
        Maintenance,
        Performance,
        Profile,
        Rides,
        Waypoints
    }
}
