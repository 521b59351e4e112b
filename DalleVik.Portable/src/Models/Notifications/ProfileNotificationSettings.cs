/*
 * Groups a profile's notification settings: app type, promotional and sync flags, and per-type
 * preferences.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.Notifications
{
    public class ProfileNotificationSettings
    {
        public string AppType { get; set; }
        public NotificationPromotionalContent PromotionalContent { get; set; }
        public NotificationSyncContent SyncContent { get; set; }

        /// <summary>
        /// Serialized under the name notifications and omitted when the list is null.
        /// </summary>
        [JsonProperty("notifications", NullValueHandling = NullValueHandling.Ignore)]
        public List<NotificationPreferenceSetting> NotificationPreferences { get; set; }
    }
}
