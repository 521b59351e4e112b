/*
 * Handles taps on device-installed notifications by running the shared base tap behaviour first
 * and then handing the notification to the device-installed notification handler, with no
 * navigation of its own.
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
    public class TalvitraDeviceInstalledNotificationViewModel : NotificationViewModelBase<TalvitraDeviceInstalledNotification>

    {
        private readonly ITalvitraDeviceInstalledNotificationHandler actionHandler;
        private readonly NavigationService navigationService;

        public TalvitraDeviceInstalledNotificationViewModel(ITalvitraDeviceInstalledNotificationHandler talvitraDeviceInstalledNotificationHandler,
                                                          NavigationService navigationService,
                                                          ILocalyticsXamarinForms localyticsXamarinForms,
                                                          INotificationService notificationService,
                                                          TalvitraDeviceInstalledNotification entity)
            : base(localyticsXamarinForms, notificationService, entity)
        {
            this.actionHandler = talvitraDeviceInstalledNotificationHandler;
            this.navigationService = navigationService;
        }

        protected override async Task OnTappedAsync()
        {
            // Read before the base call so the handler receives the entity that was tapped, even
            // if the base step reassigns Entity.
            var entity = this.Entity;

            await base.OnTappedAsync();
            await this.OnHandleActionAsync(entity);
        }

        /// <summary>
        /// Virtual, so subclasses can replace the follow-up action; by the time it runs, the
        /// awaited base tap step has finished.
        /// </summary>
        protected virtual async Task OnHandleActionAsync(TalvitraDeviceInstalledNotification notification)
        {
            await this.actionHandler.HandleAsync(notification);
        }
    }
}
