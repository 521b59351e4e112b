/*
 * Adds an untyped "parameter" to the vehicle-location payload. CheckInContactsNotificationBaseDto
 * copies it to the model.
 */
#region

using Newtonsoft.Json;

#endregion

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties
{
    public class CheckInContactsNotificationPropertiesDto : VehicleLocationNotificationPropertiesDto
    {
        [JsonProperty("parameter", NullValueHandling = NullValueHandling.Include)]
        public object Parameter { get; set; }
    }
}
