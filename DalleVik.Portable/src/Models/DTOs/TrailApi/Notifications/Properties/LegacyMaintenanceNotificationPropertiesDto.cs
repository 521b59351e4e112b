/*
 * Maps the JSON key "reminderId" to MaintenanceReminderId, which LegacyMaintenanceNotificationDto
 * copies to its model.
 */
#region

using Newtonsoft.Json;

#endregion

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties
{
    public class LegacyMaintenanceNotificationPropertiesDto : NotificationPropertiesDto
    {
        [JsonProperty("reminderId", NullValueHandling = NullValueHandling.Include)]
        public string MaintenanceReminderId { get; set; }
    }
}
