/*
 * Selects the explore category: default, events, rides, places or clubs.
 */
namespace DalleVik.Portable.Models
{
    public enum ExploreType
    {
        Default,
        Events,
        Rides,
        Places,
        Clubs,
    }
}
