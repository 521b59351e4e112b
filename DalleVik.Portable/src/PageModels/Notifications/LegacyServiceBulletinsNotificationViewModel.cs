/*
 * Sends a tap on a legacy service bulletins notification to the vehicle notification list page,
 * then runs the base tap behaviour.
 */
using System.Threading.Tasks;

using LocalyticsXamarin.Forms;

using DalleVik.Portable.Models.Notifications;
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.PageModels.Notifications.Abstractions;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels.Notifications
{
    public class LegacyServiceBulletinsNotificationViewModel
        : NotificationViewModelBase<DalleVik.Portable.Models.Notifications.LegacyServiceBulletinsNotification>
    {
        private readonly INavigationService navigationService;

        public LegacyServiceBulletinsNotificationViewModel(INavigationService navigationService, ILocalyticsXamarinForms localyticsXamarinForms, INotificationService notificationService, DalleVik.Portable.Models.Notifications.LegacyServiceBulletinsNotification entity)
            : base(localyticsXamarinForms, notificationService, entity)
        {
            this.navigationService = navigationService;
        }

        protected override async Task OnTappedAsync()
        {
            // Navigation is awaited before the base step, so the base logic runs only once the
            // list page navigation completes.
            await this.OnServiceBulletinsNotificationTappedAsync();
            await base.OnTappedAsync();
        }

        private Task OnServiceBulletinsNotificationTappedAsync()
        {
            // The notification's own data is not used: the list page opens with a null parameter
            // for every notification of this type.
            return this.navigationService.NavigateTo<VehicleNotificationListPageModel>(null);
        }
    }
}
