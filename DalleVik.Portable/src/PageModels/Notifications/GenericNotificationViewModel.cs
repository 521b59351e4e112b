/*
 * Gives generic notifications a typed view model with no behaviour beyond
 * NotificationViewModelBase, so tapping one does only what the base tap logic does.
 */
using LocalyticsXamarin.Forms;

using DalleVik.Portable.Models.Notifications;
using DalleVik.Portable.PageModels.Notifications.Abstractions;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels.Notifications
{
    public class GenericNotificationViewModel
        : NotificationViewModelBase<GenericNotification>
    {
        public GenericNotificationViewModel(ILocalyticsXamarinForms localyticsXamarinForms, INotificationService notificationService, GenericNotification entity)
            : base(localyticsXamarinForms, notificationService, entity)
        {
        }
    }
}
