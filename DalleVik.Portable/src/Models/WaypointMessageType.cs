/*
 * Where a waypoint request puts the waypoint: the current location, the map center or a given
 * spot.
 */
namespace DalleVik.Portable.Models
{
    public enum WaypointMessageType
    {
        AddAtCurrentLocation,
        AddAtMapCenter,
        SaveAtSpecifiedLocation,
        AddAtSpecifiedLocation
    }
}
