/*
 * String constants for local notifications: a base channel id, a group ride messaging channel
 * built on it, and the keys used in notification data.
 */
namespace DalleVik.Portable.Models.Notifications.Local
{
    public static class LocalNotificationConsts
    {
        public const string BaseChannelId = "com.rensaren.ridecommand";

        //
        // Group ride notifications
        //
        public static class GroupRideMessaging
        {
            /// <summary>
            /// Built by compile-time concatenation, so changing BaseChannelId also changes this
            /// channel id.
            /// </summary>
            public const string ChannelId = LocalNotificationConsts.BaseChannelId + ".groupride.messaging";
            public const string GroupName = "GroupMessage";
            public const string IdType = "GroupRideMessaging";
        }

        /// <summary>
        /// Key names for entries in notification data dictionaries.
        /// </summary>
        public static class SharedDataKeys
        {
            public const string DataId = "DataId";
            public const string DataIdType = "DataIdType";
            public const string NotificationGroupName = "NotificationGroupName";
            public const string LocalNotificationIndicator = "LocalNotificationIndicator";
        }
    }
}
