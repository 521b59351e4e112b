using System;
using System.Collections.Generic;
using DalleVik.Portable.Extensions;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.Models.Notifications.Abstractions
{
    /// <summary>
    /// Runs notification handling on the main thread. The caller can start it right away or through
    /// the platform's background hook.
    /// </summary>
    public abstract class RemoteNotificationExecutorBase : IEnableLogger
    {
        protected readonly Lazy<IThreadInvocationHelper> threadHelper;
        protected Lazy<INotificationService> notificationService;

        /// <summary>
        /// Wrapped in Lazy so the services are resolved on first use rather than at construction.
        /// Lazy's default mode resolves each of them only once, even across threads.
        /// </summary>
        public RemoteNotificationExecutorBase(Func<INotificationService> notificationServiceProvider, Func<IThreadInvocationHelper> threadHelperProvider)
        {
            notificationService = new Lazy<INotificationService>(notificationServiceProvider);
            threadHelper = new Lazy<IThreadInvocationHelper>(threadHelperProvider);
        }

        /// <summary>
        /// Platform hook that schedules the action off the calling thread.
        /// </summary>
        protected abstract void ExecuteActionOnBackground(Action action);

        protected virtual void ExecuteLocalNotificationAction(IDictionary<string, string> notificationData, bool fromBackground)
        {
            // Null data schedules nothing at all.
            if(notificationData == null)
            {
                return;
            }

            // The async lambda becomes an async void Action. An exception escaping it could not be
            // observed by any caller, so everything is caught and logged inside.
            var work = EnsureActionOnMainThread(async () =>
            {
                try
                {
                    await notificationService.Value.HandleLocalNotification(notificationData);
                }
                catch(Exception ex)
                {
                    this.Log().Error(ex, "Local Notification Action Failed");
                }
            });

            ExecuteNotificationAction(work, fromBackground);
        }

        protected virtual void ExecuteRemoteNotificationAction(Guid guid, bool fromBackground)
        {
            // Same pattern as the local path: post to the main thread, then catch and log every
            // failure from the service.
            var work = EnsureActionOnMainThread(async () =>
            {
                try
                {
                    await notificationService.Value.HandlePushNotification(guid);
                }
                catch (Exception ex)
                {
                    this.Log().Error(ex, "Push Notification Action Failed");
                }
            });

            ExecuteNotificationAction(work, fromBackground);
        }

        protected virtual void ExecuteRemoteNotificationAction<T>(T notification, bool fromBackground) where T : NotificationBase
        {
            // The notification is captured by the lambda and is read only when the main thread
            // runs the work.
            var work = EnsureActionOnMainThread(async () =>
            {
                try
                {
                    await notificationService.Value.HandlePushNotification(notification);
                }
                catch (Exception ex)
                {
                    this.Log().Error(ex, "Push Notification Action Failed");
                }
            });

            ExecuteNotificationAction(work, fromBackground);
        }

        /// <summary>
        /// Executes the notification handling action. When the provided fromBackground is true the work will be scheduled on the platforms background thread, otherwise the action is executed immediately in the current context
        /// </summary>
        protected virtual void ExecuteNotificationAction(Action action, bool fromBackground)
        {
            // Both branches return before the handling itself runs, because the work only queues
            // onto the main thread.
            if (fromBackground)
            {
                ExecuteActionOnBackground(action);
            }
            else
            {
                // A null action is ignored in the immediate path.
                action?.Invoke();
            }
        }

        /// <summary>
        /// Should take the provided action and schedule it on the platforms main/UI thread. The returned action should be used instead of invoking the action directly
        /// </summary>
        protected virtual Action EnsureActionOnMainThread(Action action)
        {
            // The returned action only queues the given one. BeginInvokeOnMainThread returns at
            // once, without waiting.
            return () =>
            {
                Device.BeginInvokeOnMainThread(action);
            };
        }

        /// <summary>
        /// Returns a handler which can be used to hook the provided sender action, and then internally hooks the provided unhook action. The intent is to remove the need to perform this common task at every call site
        /// </summary>
        protected virtual EventHandler ExecuteActionThenUnhook<TSender>(Action<TSender> action, Action<TSender> unhookAction) where TSender : class
        {
            return (sender, e) =>
            {
                // A sender that is not a TSender arrives here as null, and both actions receive
                // that null.
                var impl = sender as TSender;
                try
                {
                    action?.Invoke(impl);
                }
                finally
                {
                    // The finally block detaches the handler even when the action throws, so it
                    // can never run a second time.
                    unhookAction?.Invoke(impl);
                }
            };
        }

    }
}
