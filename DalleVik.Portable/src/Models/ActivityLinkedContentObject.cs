/*
 * Groups the content kinds a feed entry can link to, one reference per kind; nothing here limits
 * how many are set.
 */
using DalleVik.Portable.Models.V2;

namespace DalleVik.Portable.Models
{
    public class ActivityLinkedContentObject
    {
        public Waypoint Waypoint { get; set; }
        public RideRecording TrackedRide { get; set; }
        public V2.PlannedRide PlannedRide { get; set; }
        public Geofence Geofence { get; set; }
        public Collection Collection { get; set; }
        public Event Event { get; set; }
    }
}
