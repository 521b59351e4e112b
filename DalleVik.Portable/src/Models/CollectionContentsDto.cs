/*
 * Server JSON for a collection's contents, with one nullable list per entity kind, flattened into
 * a single CollectionContents of ModelBase items. ToCollectionContents converts each list with
 * that kind's own converter, in a fixed order: waypoints, tracked rides, planned rides, geofences,
 * nested collections, then events. A null list adds nothing. ToShareableModels keeps only the
 * converted items that implement IShareableModel.
 */
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Models.DTOs.TrailApi;
using DalleVik.Portable.Models.Dto.V2;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models
{
    /// <summary>The entities in a collection, one list per kind, as the server sends them.</summary>
    public class CollectionContentsDto
    {
        [JsonProperty("waypoints")]
        public List<WaypointDto> Waypoints { get; set; }

        [JsonProperty("trackedRides")]
        public List<RideRecordingDto> TrackedRides { get; set; }

        [JsonProperty("plannedRides")]
        public List<V2.PlannedRideDto> PlannedRides { get; set; }

        [JsonProperty("geofences")]
        public List<GeofenceContainerDto> Geofences { get; set; }

        [JsonProperty("collections")]
        public List<CollectionDto> Collections { get; set; }

        [JsonProperty("events")]
        public List<EventDto> Events { get; set; }

        public CollectionContents ToCollectionContents()
        {
            var contents = new CollectionContents();
            // Casting to ModelBase gives every AddRange the same sequence type; a null list falls
            // back to an empty sequence, so the result keeps the order of the kinds.
            contents.AddRange(Waypoints?.Select(w => (ModelBase)w.ConvertToWaypoint()) ?? Enumerable.Empty<ModelBase>());
            contents.AddRange(TrackedRides?.Select(r => (ModelBase)r.ConvertToRideRecording()) ?? Enumerable.Empty<ModelBase>());
            contents.AddRange(PlannedRides?.Select(p => (ModelBase)p.ToPlannedRide()) ?? Enumerable.Empty<ModelBase>());
            contents.AddRange(Geofences?.Select(g => (ModelBase)g.ConvertToGeofence()) ?? Enumerable.Empty<ModelBase>());
            contents.AddRange(Collections?.Select(c => (ModelBase)c.ToCollection()) ?? Enumerable.Empty<ModelBase>());
            contents.AddRange(Events?.Select(e => (ModelBase)e.ToEvent()) ?? Enumerable.Empty<ModelBase>());
            return contents;
        }

        /// <summary>
        /// Runs the full conversion on every call and then filters by interface, so items that are
        /// not shareable are built and then discarded.
        /// </summary>
        public IEnumerable<IShareableModel> ToShareableModels() => ToCollectionContents().OfType<IShareableModel>();
    }
}
