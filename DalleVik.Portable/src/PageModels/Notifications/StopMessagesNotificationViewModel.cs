/*
 * Notification item for stop-message notifications. A tap first lets the base mark the entity read
 * and log the event. It then passes the notification to the stop-message handler. No back
 * navigation happens before the handler runs.
 */
using System.Threading.Tasks;
using LocalyticsXamarin.Forms;
using DalleVik.Portable.Models.Notifications;
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.PageModels.Notifications.Abstractions;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels.Notifications
{
    public class StopMessagesNotificationViewModel : NotificationViewModelBase<Models.Notifications.StopMessageNotification>
    {
        private readonly IStopMessagePushNotificationHandler actionHandler;
        private readonly NavigationService navigationService;

        public StopMessagesNotificationViewModel(IStopMessagePushNotificationHandler stopMessagePushNotificationHandler, NavigationService navigationService, ILocalyticsXamarinForms localyticsXamarinForms, INotificationService notificationService, Models.Notifications.StopMessageNotification entity) : base(localyticsXamarinForms, notificationService, entity)
        {
            actionHandler = stopMessagePushNotificationHandler;
            this.navigationService = navigationService;
        }

        protected override async Task OnTappedAsync()
        {
            // The notification is captured before the base await, so the handler receives the
            // original entity even if Entity is cleared during that await.
            var notification = Entity;

            await base.OnTappedAsync();

            await OnHandleActionAsync(notification);
        }

        /// <summary>
        /// Runs after the read-marking and logging have finished. It is virtual, so a subclass can
        /// replace the handler call.
        /// </summary>
        protected virtual async Task OnHandleActionAsync(Models.Notifications.StopMessageNotification notification)
        {
            await actionHandler.HandleAsync(notification);
        }
    }
}
