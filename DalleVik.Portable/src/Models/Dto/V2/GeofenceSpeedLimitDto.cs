using System;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.Dto.V2
{
    public class GeofenceSpeedLimitDto
    {
        public GeofenceSpeedLimitDto()
        {
        }

        /// <summary>
        /// youthGeofenceData must not be null. Its limits are copied as they are.
        /// </summary>
        public GeofenceSpeedLimitDto(YouthGeofenceData youthGeofenceData)
        {
            this.GeofenceId = youthGeofenceData.GeofenceId;
            this.MaxSpeedInside = youthGeofenceData.MaxSpeedInside;
            this.MaxSpeedOutside = youthGeofenceData.MaxSpeedOutside;
            this.IsActive = youthGeofenceData.IsActive;
        }

        [JsonProperty("geofenceId")]
        public Guid GeofenceId { get; set; }

        /// <summary>
        ///     Gets or sets the max speed allowed inside the geofence
        /// </summary>
        /// <value>The max speed inside.</value> 
        [JsonProperty("maxSpeedInside")]
        public int? MaxSpeedInside { get; set; }

        /// <summary>
        ///     Gets or sets the max speed allowed outside the geofence
        /// </summary>
        /// <value>The max speed outside.</value>
        [JsonProperty("maxSpeedOutside")]
        public int? MaxSpeedOutside { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether this <see cref="GeofenceSpeedLimitDto"/>'s alert is active.
        /// </summary>
        /// <value><c>true</c> if this alert is active; otherwise, <c>false</c>.</value>
        [JsonProperty("isActive")]
        public bool IsActive { get; set; }

        /// <summary>
        /// Create a YouthGeofenceData from the current values in this object.
        /// </summary>
        public YouthGeofenceData ConvertToYouthGeofenceData()
        {
            // A missing limit becomes 29 in the model. Converting back through the constructor
            // therefore sends 29 rather than null.
            return new YouthGeofenceData
            {
                GeofenceId = this.GeofenceId,
                MaxSpeedInside = this.MaxSpeedInside ?? 29,
                MaxSpeedOutside = this.MaxSpeedOutside ?? 29,
                IsActive = this.IsActive
            };
        }
    }
}
