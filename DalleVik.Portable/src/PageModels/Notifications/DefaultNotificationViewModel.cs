/*
 * Provides view models for notifications that need no special tap handling: a non-generic one over
 * a plain NotificationBase entity and a generic one typed to a concrete notification class.
 */
using LocalyticsXamarin.Forms;

using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.PageModels.Notifications.Abstractions;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels.Notifications
{
    public class DefaultNotificationViewModel : NotificationViewModelBase
    {
        public DefaultNotificationViewModel(ILocalyticsXamarinForms localyticsXamarinForms, INotificationService notificationService, NotificationBase entity)
            : base(localyticsXamarinForms, notificationService, entity)
        {
        }
    }

    /// <summary>
    /// The new() constraint limits T to notification types with a public parameterless constructor,
    /// a condition the non-generic variant does not impose.
    /// </summary>
    public class DefaultNotificationViewModel<T> : NotificationViewModelBase<T>
        where  T : NotificationBase, new()
    {
        public DefaultNotificationViewModel(ILocalyticsXamarinForms localyticsXamarinForms, INotificationService notificationService, T entity)
            : base(localyticsXamarinForms, notificationService, entity)
        {
        }
    }
}
