/*
 * Geofence check results with fixed codes: inside, outside, or a reason no answer exists.
 */
namespace DalleVik.Portable.Models
{
    public enum GeofenceStatus
    {
        OutsideGeofence = 0,
        InsideGeofence = 1,
        GeofenceDisabled = 2,
        NoSatelliteFix = 3,
        IllegalGeocoordinate = 4,
        CurruptData = 5,
        NoData = 6,
    }
}
