/*
 * OTA update payload. Code and "cmsId" are nested inside an inner "properties" object, and
 * unmapped outer keys land in the inherited AdditionalData.
 */
#region

using Newtonsoft.Json;

#endregion

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties
{
    public class OtaUpdateNotificationInnerPropertiesDto : CodeNotificationPropertiesDto
    {
        [JsonProperty("cmsId", NullValueHandling = NullValueHandling.Include)]
        public string CMSID { get; set; }
    }

    public class OtaUpdateNotificationPropertiesDto : NotificationPropertiesDto
    {
        /// <summary>
        /// TalvitraDeviceUpdatedNotificationDto never reads this. It takes cmsId from the outer
        /// AdditionalData instead.
        /// </summary>
        [JsonProperty("properties", NullValueHandling = NullValueHandling.Include)]
        public OtaUpdateNotificationInnerPropertiesDto InnerProperties { get; set; }
    }
}
