/*
 * Accessory payload that adds two things to the vehicle-location fields: an untyped "parameter",
 * held as whatever Json.NET produces for object, and an "imei" string.
 */
#region

using Newtonsoft.Json;

#endregion

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties
{
    public class AccessoriesNotificationPropertiesDto : VehicleLocationNotificationPropertiesDto
    {
        [JsonProperty("parameter", NullValueHandling = NullValueHandling.Include)]
        public object Parameter { get; set; }

        [JsonProperty("imei")]
        public string Imei { get; set; }
    }
}
