/*
 * Root of every properties DTO. [JsonExtensionData] gathers any JSON keys that no subclass maps,
 * such as the "cmsId" read by TalvitraDeviceUpdatedNotificationDto.
 */
#region

using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#endregion

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties
{
    public class NotificationPropertiesDto
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> AdditionalData { get; set; }
    }
}
