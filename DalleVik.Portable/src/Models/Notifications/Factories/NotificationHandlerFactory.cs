/*
 * Chooses the code to run for an incoming notification and returns it as a
 * NotificationHandlerDelegate, which does nothing until it is invoked. For push notifications,
 * GetPushNotificationHandlerFor reads the notification's runtime type and calls the generic
 * GetPushNotificationHandler with that type through reflection. The handler lookup is therefore
 * typed by the concrete class rather than by NotificationBase. A push notification with no
 * matching handler goes to the generic default handler. For local notifications, each handler is
 * asked in turn whether it accepts the data dictionary.
 */
using DalleVik.Portable.Models.Notifications.Abstractions;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DalleVik.Portable.Models.Notifications.Factories
{
    public class NotificationHandlerFactory : IPushNotificationHandlerFactory, ILocalNotificationHandlerFactory
    {
        /// <summary>
        /// Filled on the first non-null push lookup and reused afterwards. The method is found by
        /// name among public instance methods, so renaming GetPushNotificationHandler breaks this
        /// lookup.
        /// </summary>
        private MethodInfo getPushNotificationHandlerMethodInfo;

        protected IEnumerable<IPushNotificationHandler> PushNotificationHandlers { get; }
        protected IEnumerable<ILocalNotificationHandler> LocalNotificationHandlers { get; }
        protected IGenericPushNotificationHandler DefaultPushNotificationHandler { get; }

        public NotificationHandlerFactory(
            IGenericPushNotificationHandler defaultPushNotificationHandler,
            IEnumerable<IPushNotificationHandler> pushNotificationHandlers,
            IEnumerable<ILocalNotificationHandler> localNotificationHandlers)
        {
            DefaultPushNotificationHandler = defaultPushNotificationHandler;
            PushNotificationHandlers = pushNotificationHandlers;
            LocalNotificationHandlers = localNotificationHandlers;
        }

        public NotificationHandlerDelegate GetPushNotificationHandlerFor(NotificationBase notification)
        {
            if (notification == null)
            {
                // A null notification has no runtime type to dispatch on, so the default handler
                // receives null.
                return () => DefaultPushNotificationHandler.HandleAsync(notification);
            }

            var notificationType = notification.GetType();
            if (getPushNotificationHandlerMethodInfo == null)
            {
                getPushNotificationHandlerMethodInfo = GetType().GetMethod(nameof(GetPushNotificationHandler), BindingFlags.Instance | BindingFlags.Public);
            }

            // Example: a LowBatteryNotification makes this call
            // GetPushNotificationHandler<LowBatteryNotification>, so only handlers implementing
            // the interface for that exact type are considered.
            return (NotificationHandlerDelegate)getPushNotificationHandlerMethodInfo
                .MakeGenericMethod(notificationType)
                .Invoke(this, new object[] { notification });
        }

        public NotificationHandlerDelegate GetPushNotificationHandler<T>(T notification) where T : NotificationBase
        {
            // If several registered handlers implement the interface for T, the first one in
            // enumeration order wins.
            var handler = this.PushNotificationHandlers
                .OfType<IPushNotificationHandler<T>>()
                .FirstOrDefault();

            if (handler == null)
            {
                return () => DefaultPushNotificationHandler.HandleAsync(notification);
            }

            return () => handler.HandleAsync(notification);
        }

        public NotificationHandlerDelegate GetLocalNotificationHandlerFor(IDictionary<string, string> data)
        {
            // Handlers are asked in registration order, and the first whose CanHandle accepts the
            // data is used. If none accepts it, the delegate returns an already completed task.
            var handler = this.LocalNotificationHandlers.FirstOrDefault(x => x.CanHandle(data));
            if (handler == null)
            {
                return () => System.Threading.Tasks.Task.CompletedTask;
            }

            return () => handler.HandleAsync(data);
        }
    }
}
