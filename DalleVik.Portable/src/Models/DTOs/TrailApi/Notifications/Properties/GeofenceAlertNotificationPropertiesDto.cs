/*
 * Geofence alert payload. It nests the geofence's name, type and id in GeofenceInformationDto
 * under "geofenceInformation" and adds a "breachType" string.
 */
#region

using Newtonsoft.Json;

#endregion

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties
{
    public class GeofenceInformationDto
    {
        [JsonProperty("name", NullValueHandling = NullValueHandling.Include)]
        public string Name { get; set; }

        [JsonProperty("type", NullValueHandling = NullValueHandling.Include)]
        public string Type { get; set; }

        [JsonProperty("id", NullValueHandling = NullValueHandling.Include)]
        public string Id { get; set; }
    }

    public class GeofenceAlertNotificationPropertiesDto : VehicleLocationNotificationPropertiesDto
    {
        /// <summary>
        /// May be null. GeofenceAlertNotificationDto checks it before copying the name, type and
        /// id.
        /// </summary>
        [JsonProperty("geofenceInformation", NullValueHandling = NullValueHandling.Include)]
        public GeofenceInformationDto GeofenceInformation { get; set; }

        [JsonProperty("breachType", NullValueHandling = NullValueHandling.Include)]
        public string BreachType { get; set; }
    }
}
