/*
 * Turns a named, located model into a planned-ride stop feature tagged "adhocWaypoint", passing
 * null as the second argument.
 */
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using DalleVik.Portable.Models.V2;

namespace DalleVik.Portable.Models
{
    public class NamedAdhocLocation : ModelWithLocation
    {
        public PlannedRideFeature ToPlannedRideFeature()
        {
            return PlannedRideFeatureCollection.CreateStopFeature(GeoCoordinate, null, Name, GuidKey, "adhocWaypoint");
        }
    }
}
