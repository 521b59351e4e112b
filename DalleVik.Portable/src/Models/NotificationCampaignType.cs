using Newtonsoft.Json;
using DalleVik.Portable.Converters;

namespace DalleVik.Portable.Models
{
    /// <summary>
    /// This is an enumeration of all notification campaign types.
    /// </summary>
    [JsonConverter(typeof(TolerantEnumConverter))]
    public enum NotificationCampaignType
    {
        /// <summary>
        /// Unknown is 0, so unread or unset types default to it.
        /// </summary>
        Unknown = 0,
        Maintenance,
        Information,
        ServiceBulletins,
        Events,
        NewTrackedRide,
        Security,
        /// <summary>
        /// Members after Unknown count up from 1; add new types at the end.
        /// </summary>
        SOSAlert,
    }
}
