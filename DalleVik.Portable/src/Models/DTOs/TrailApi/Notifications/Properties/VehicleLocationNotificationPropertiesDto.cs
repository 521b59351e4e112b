/*
 * Location fields used by most payloads: "vin", a nullable "timestamp" and a "location" point
 * whose Coordinates IgnitionSecurityNotificationDto reads as longitude, latitude and elevation.
 * Because it inherits from CodeNotificationPropertiesDto, "code" deserializes here too.
 */
#region

using System;
using Newtonsoft.Json;

#endregion

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties
{
    public class VehicleLocationNotificationPropertiesDto : CodeNotificationPropertiesDto
    {
        [JsonProperty("vin", NullValueHandling = NullValueHandling.Include)]
        public string VIN { get; set; }

        [JsonProperty("timestamp", NullValueHandling = NullValueHandling.Include)]
        public DateTime? TimeStamp { get; set; }

        [JsonProperty("location", NullValueHandling = NullValueHandling.Include)]
        public PointGeometryDto Location { get; set; }
    }
}
