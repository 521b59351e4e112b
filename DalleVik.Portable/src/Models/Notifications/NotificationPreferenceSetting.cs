/*
 * Pairs one notification type with the preference chosen for it.
 */
namespace DalleVik.Portable.Models.Notifications
{
    public class NotificationPreferenceSetting
    {
        public NotificationTypeEnum Type { get; set; }
        public NotificationPreferences Preference { get; set; }
    }
}
