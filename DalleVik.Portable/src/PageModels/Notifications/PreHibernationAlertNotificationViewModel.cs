/*
 * Notification item for pre-hibernation alerts. A tap runs the standard mark-as-read and analytics
 * step, then hands the notification to its dedicated handler. Unlike the vehicle-location items,
 * it does not navigate back first.
 */
using System.Threading.Tasks;
using LocalyticsXamarin.Forms;
using DalleVik.Portable.Models.Notifications;
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.PageModels.Notifications.Abstractions;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels.Notifications
{
    public class PreHibernationAlertNotificationViewModel : NotificationViewModelBase<PreHibernationAlertNotification>
    {
        private readonly IPreHibernationAlertNotificationHandler actionHandler;
        private readonly NavigationService navigationService;

        public PreHibernationAlertNotificationViewModel(IPreHibernationAlertNotificationHandler preHibernationAlertNotificationHandler, NavigationService navigationService, ILocalyticsXamarinForms localyticsXamarinForms, INotificationService notificationService, PreHibernationAlertNotification entity) : base(localyticsXamarinForms, notificationService, entity)
        {
            actionHandler = preHibernationAlertNotificationHandler;
            this.navigationService = navigationService;
        }

        protected override async Task OnTappedAsync()
        {
            // The entity is captured before awaiting the base, so the handler still receives the
            // original notification if Entity is cleared meanwhile.
            var notification = Entity;

            await base.OnTappedAsync();

            await OnHandleActionAsync(notification);
        }

        /// <summary>
        /// The handler is called only after the base has marked the notification read and logged
        /// it. Subclasses can override this to change what a tap does.
        /// </summary>
        protected virtual async Task OnHandleActionAsync(PreHibernationAlertNotification notification)
        {
            await actionHandler.HandleAsync(notification);
        }
    }
}
