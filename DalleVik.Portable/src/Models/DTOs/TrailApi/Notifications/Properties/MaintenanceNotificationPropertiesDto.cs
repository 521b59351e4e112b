/*
 * Adds "mileageThreshold" as a string. MileageBasedMaintenanceNotificationDto copies it unparsed.
 */
#region

using Newtonsoft.Json;

#endregion

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties
{
    public class MaintenanceNotificationPropertiesDto : VehicleLocationNotificationPropertiesDto
    {
        [JsonProperty("mileageThreshold", NullValueHandling = NullValueHandling.Include)]
        public string MileageThreshold { get; set; }
    }
}
