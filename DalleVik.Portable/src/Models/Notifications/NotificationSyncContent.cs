/*
 * Holds two ride sync flags under camelCase JSON names; as bools, both are written even when
 * false.
 */
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.Notifications
{
    public class NotificationSyncContent
    {
        [JsonProperty("plannedRide", NullValueHandling = NullValueHandling.Ignore)]
        public bool PlannedRide { get; set; }

        [JsonProperty("trackedRide", NullValueHandling = NullValueHandling.Ignore)]
        public bool TrackedRide { get; set; }
    }
}
