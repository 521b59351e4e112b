/*
 * Wraps whichever kinds of content an activity item links to: waypoint, tracked ride, planned
 * ride, geofence, collection or event. Each member has its own DTO, and any kind not present stays
 * null and is left out of the JSON. ConvertToModel reverses the constructor by calling each child
 * DTO's own converter.
 */
namespace DalleVik.Portable.Models
{
    public class ActivityLinkedContentObjectDto
    {
        /// <summary>
        /// A null model leaves all six members null.
        /// </summary>
        public ActivityLinkedContentObjectDto(ActivityLinkedContentObject model)
        {
            if (model == null)
            {
                return;
            }

            // Each child DTO is built only when the matching model member is set; otherwise the
            // member stays null.
            Waypoint = model.Waypoint == null ? null : new Dto.V2.WaypointDto(model.Waypoint);
            // The recording DTO also receives the ride's position details, read null-safely from
            // the same ride.
            TrackedRide = model.TrackedRide == null ? null : new RideRecordingDto(model.TrackedRide, model.TrackedRide?.PositionDetails);
            PlannedRide = model.PlannedRide == null ? null : new V2.PlannedRideDto(model.PlannedRide);
            Geofence = model.Geofence == null ? null : new GeofenceContainerDto(model.Geofence);
            Collection = model.Collection == null ? null : new DTOs.TrailApi.CollectionDto(model.Collection);
            Event = model.Event == null ? null : new DTOs.TrailApi.EventDto(model.Event);
        }

        [Newtonsoft.Json.JsonProperty("waypoint", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Dto.V2.WaypointDto Waypoint { get; set; }

        [Newtonsoft.Json.JsonProperty("trackedRide", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public RideRecordingDto TrackedRide { get; set; }

        [Newtonsoft.Json.JsonProperty("plannedRide", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public V2.PlannedRideDto PlannedRide { get; set; }

        [Newtonsoft.Json.JsonProperty("collection", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public DTOs.TrailApi.CollectionDto Collection { get; set; }

        [Newtonsoft.Json.JsonProperty("event", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public DTOs.TrailApi.EventDto Event { get; set; }

        [Newtonsoft.Json.JsonProperty("geofence", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public GeofenceContainerDto Geofence { get; set; }

        /// <summary>
        /// Members that are null stay null on the model because of the null-conditional calls, so a
        /// round trip keeps only the kinds that were present.
        /// </summary>
        public ActivityLinkedContentObject ConvertToModel()
        {
            return new ActivityLinkedContentObject
            {
                Waypoint = Waypoint?.ConvertToWaypoint(),
                TrackedRide = TrackedRide?.ConvertToRideRecording(),
                PlannedRide = PlannedRide?.ToPlannedRide(),
                Geofence = Geofence?.ConvertToGeofence(),
                Collection = Collection?.ToCollection(),
                Event = Event?.ToEvent()
            };
        }
    }
}
