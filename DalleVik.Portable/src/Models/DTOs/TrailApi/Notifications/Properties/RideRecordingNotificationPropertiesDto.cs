/*
 * Adds "tripId" to the vehicle-location payload. PostRideReportNotificationDto uses it as its
 * properties type.
 */
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties
{
    public class RideRecordingNotificationPropertiesDto : VehicleLocationNotificationPropertiesDto
    {
        [JsonProperty("tripId", NullValueHandling = NullValueHandling.Include)]
        public string TripId { get; set; }
    }
}
