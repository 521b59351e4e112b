/*
 * Redeclares VIN under the uppercase "VIN" key, which hides the inherited VIN mapped to "vin". It
 * also adds "tripId".
 */
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties
{
    public class PostRideReportNotificationPropertiesDto : VehicleLocationNotificationPropertiesDto
    {
        [JsonProperty("tripId", NullValueHandling = NullValueHandling.Include)]
        public string TripId { get; set; }

        [JsonProperty("VIN", NullValueHandling = NullValueHandling.Include)]
        public string VIN { get; set; }
    }
}
