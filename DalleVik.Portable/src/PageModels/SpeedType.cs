/*
 * Which speed is meant: overall, inside a geofence or outside it.
 */
namespace DalleVik.Portable.PageModels
{
    public enum SpeedType
    {
        Overall,
        InsideGeofence,
        OutsideGeofence
    }
}
