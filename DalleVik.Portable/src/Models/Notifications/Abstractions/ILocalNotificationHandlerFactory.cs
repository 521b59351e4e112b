/*
 * Picks a parameterless, awaitable handler delegate for a local notification payload.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Models.Notifications.Abstractions
{
    public interface ILocalNotificationHandlerFactory
    {
        NotificationHandlerDelegate GetLocalNotificationHandlerFor(IDictionary<string, string> data);
    }
}
