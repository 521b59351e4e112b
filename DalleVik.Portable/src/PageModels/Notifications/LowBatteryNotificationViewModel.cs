/*
 * Handles taps on low battery notifications by running the shared base tap behaviour and then
 * handing the notification to the low battery push-notification handler, with no navigation of its
 * own.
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
    public class LowBatteryNotificationViewModel : NotificationViewModelBase<LowBatteryNotification>

    {
        private readonly ILowBatteryPushNotificationHandler actionHandler;
        private readonly NavigationService navigationService;

        public LowBatteryNotificationViewModel(ILowBatteryPushNotificationHandler lowBatteryPushNotificationHandler,
                                               NavigationService navigationService,
                                               ILocalyticsXamarinForms localyticsXamarinForms,
                                               INotificationService notificationService,
                                               LowBatteryNotification entity)
            : base(localyticsXamarinForms, notificationService, entity)
        {
            this.actionHandler = lowBatteryPushNotificationHandler;
            this.navigationService = navigationService;
        }

        protected override async Task OnTappedAsync()
        {
            // Read before the base call so the handler gets the entity that was tapped, even if
            // the base step reassigns Entity.
            var entity = this.Entity;

            await base.OnTappedAsync();
            await this.OnHandleActionAsync(entity);
        }

        /// <summary>
        /// Virtual, so subclasses can change the follow-up action; the base tap step has already
        /// completed when this runs.
        /// </summary>
        protected virtual async Task OnHandleActionAsync(LowBatteryNotification notification)
        {
            await this.actionHandler.HandleAsync(notification);
        }
    }
}
