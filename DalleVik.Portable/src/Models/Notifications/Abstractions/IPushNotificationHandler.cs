/*
 * Typed push handler that adds HandleAsync for one NotificationBase subtype to the non-generic
 * interface.
 */
using System.Threading.Tasks;

namespace DalleVik.Portable.Models.Notifications.Abstractions
{
    public interface IPushNotificationHandler<T> : IPushNotificationHandler
        where T : NotificationBase
    {
        Task HandleAsync(T notification);
    }
}
