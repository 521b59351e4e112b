/*
 * Holds dismissal flags for promotional content areas, mapped to camelCase JSON names through
 * Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.Notifications
{
    public class NotificationPromotionalContent
    {
        /// <summary>
        /// A non-nullable bool is never null, so each flag here is serialized even when false, and
        /// a missing JSON field reads as false.
        /// </summary>
        [JsonProperty("dismissPlannedRide", NullValueHandling = NullValueHandling.Ignore)]
        public bool DismissPlannedRide { get; set; }

        [JsonProperty("dismissTrackedRide", NullValueHandling = NullValueHandling.Ignore)]
        public bool DismissTrackedRide { get; set; }

        [JsonProperty("dismissPlaces", NullValueHandling = NullValueHandling.Ignore)]
        public bool DismissPlaces { get; set; }

        [JsonProperty("dismissCollections", NullValueHandling = NullValueHandling.Ignore)]
        public bool DismissCollections { get; set; }

        [JsonProperty("dismissGroupRide", NullValueHandling = NullValueHandling.Ignore)]
        public bool DismissGroupRide { get; set; }

        [JsonProperty("dismissGeofences", NullValueHandling = NullValueHandling.Ignore)]
        public bool DismissGeofences { get; set; }
    }
}
