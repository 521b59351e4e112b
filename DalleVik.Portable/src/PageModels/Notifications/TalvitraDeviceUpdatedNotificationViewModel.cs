/*
 * Handles taps on device-updated notifications: the shared base tap behaviour runs first, then the
 * view model goes back one navigation step and passes the notification to a push-notification
 * handler typed to this notification class.
 */
using System;
using System.Threading.Tasks;

using LocalyticsXamarin.Forms;

using DalleVik.Portable.Models.Notifications;
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.PageModels.Notifications.Abstractions;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels.Notifications
{
    public class TalvitraDeviceUpdatedNotificationViewModel : NotificationViewModelBase<TalvitraDeviceUpdatedNotification>
    {
        private readonly IPushNotificationHandler<TalvitraDeviceUpdatedNotification> actionHandler;
        private readonly NavigationService navigationService;

        public TalvitraDeviceUpdatedNotificationViewModel(IPushNotificationHandler<TalvitraDeviceUpdatedNotification> pushNotificationHandler,
                                                        NavigationService navigationService,
                                                        ILocalyticsXamarinForms localyticsXamarinForms,
                                                        INotificationService notificationService,
                                                        TalvitraDeviceUpdatedNotification entity)
            : base(localyticsXamarinForms, notificationService, entity)
        {
            this.actionHandler = pushNotificationHandler;
            this.navigationService = navigationService;
        }

        protected override async Task OnTappedAsync()
        {
            // Read into a local before the base call, so the handler receives the entity that was
            // tapped even if the base step reassigns Entity.
            var entity = this.Entity;

            await base.OnTappedAsync();
            await this.OnHandleActionAsync(entity);
        }

        /// <summary>
        /// Virtual, so subclasses can replace the back-then-handle sequence; the base tap step has
        /// already completed when this runs.
        /// </summary>
        protected virtual async Task OnHandleActionAsync(TalvitraDeviceUpdatedNotification notification)
        {
            // The back navigation is awaited first, so the handler acts only after it completes.
            await this.navigationService.GoBack(null, false);
            await this.actionHandler.HandleAsync(notification);
        }
    }
}
