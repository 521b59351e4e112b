/*
 * Holds the "code" string. Any unmapped JSON keys are collected through NotificationPropertiesDto.
 */
#region

using Newtonsoft.Json;

#endregion

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties
{
    public class CodeNotificationPropertiesDto : NotificationPropertiesDto
    {
        [JsonProperty("code")]
        public string Code { get; set; }
    }
}
