/*
 * Waypoint categories read and written through TolerantEnumConverter. Unknown is zero, so it is
 * the default for an unset value.
 */
using DalleVik.Portable.Converters;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models
{
    [JsonConverter(typeof(TolerantEnumConverter))]
    // ReSharper disable InconsistentNaming
    public enum WaypointType
    {
        Unknown,
        Trailhead,
        Parking,
        Restrooms,
        Scenic,
        Structure,
        Camping,
        Picnic_area,
        Drinking_water,
        Historic_site,
        Junction,
        Bridge,
        Stream_crossing,
        Mud,
        Wash,
        Evac
    }
}
