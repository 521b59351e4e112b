/*
 * Carries the "rideId" string that LegacyNewTrackedRideNotificationDto copies onto its model.
 */
#region

using Newtonsoft.Json;

#endregion

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties
{
    public class LegacyNewTrackedRideNotificationPropertiesDto : NotificationPropertiesDto
    {
        [JsonProperty("rideId", NullValueHandling = NullValueHandling.Include)]
        public string RideId { get; set; }
    }
}
