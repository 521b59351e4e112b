namespace DalleVik.Portable.Models.Notifications.Abstractions
{
    /// <summary>Any push notification handler; the factory picks the typed one for a notification.</summary>
    public interface IPushNotificationHandler
    {
    }
}
