/*
 * Adds a "lockState" string. IgnitionSecurityNotificationDto copies it onto its own LockState
 * property.
 */
#region

using Newtonsoft.Json;

#endregion

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties
{
    public class IgnitionSecurityNotificationPropertiesDto : VehicleLocationNotificationPropertiesDto
    {
        [JsonProperty("lockState", NullValueHandling = NullValueHandling.Include)]
        public string LockState { get; set; }
    }
}
