/*
 * Search result types, converted through TolerantEnumConverter in JSON. Unknown is the zero
 * default, and ISearchPropertiesDto reads this value from resultType.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Converters;

namespace DalleVik.Portable.Models
{
    [JsonConverter(typeof(TolerantEnumConverter))]
    public enum SearchTypeEnum
    {
        Unknown,
        Area,
        Collection,
        Dealer,
        Geography,
        PlannedRide,
        Poi,
        PublicWaypoint,
        Sponsor,
        TrackedRide,
        TrailSystem,
        Waypoint
    }
}
