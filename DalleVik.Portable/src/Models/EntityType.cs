/*
 * Map entity kinds, converted through TolerantEnumConverter in JSON; Unknown is declared first, so
 * it is the zero default.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Converters;

namespace DalleVik.Portable.Models
{
    [JsonConverter(typeof(TolerantEnumConverter))]
    public enum EntityType
    {
        Unknown,
        Waypoint,
        PlannedRide,
        TrackedRide,
        Geofence,
        Collection,
        Event,
        CommunityItem,
    }
}
