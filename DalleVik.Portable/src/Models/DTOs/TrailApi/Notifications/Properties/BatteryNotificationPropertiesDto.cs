/*
 * Adds "batteryVoltage" to the vehicle-location payload. Because it is nullable, a missing or null
 * voltage stays null rather than becoming 0.
 */
#region

using Newtonsoft.Json;

#endregion

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties
{
    public class BatteryNotificationPropertiesDto : VehicleLocationNotificationPropertiesDto
    {
        [JsonProperty("batteryVoltage", NullValueHandling = NullValueHandling.Include)]
        public double? BatteryVoltage { get; set; }
    }
}
