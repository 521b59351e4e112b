/*
 * Resolves push notifications to handler delegates, either through the base type or through the
 * generic type T.
 */
namespace DalleVik.Portable.Models.Notifications.Abstractions
{
    public interface IPushNotificationHandlerFactory
    {
        NotificationHandlerDelegate GetPushNotificationHandlerFor(NotificationBase notification);

        NotificationHandlerDelegate GetPushNotificationHandler<T>(T notification)
            where T : NotificationBase;
    }
}
