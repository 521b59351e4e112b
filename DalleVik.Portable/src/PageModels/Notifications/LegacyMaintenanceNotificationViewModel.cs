/*
 * Lets a tap on a legacy maintenance notification open the service alert page for the reminder it
 * refers to. The reminder is looked up by id through the maintenance reminder service. This custom
 * navigation runs before the base tap behaviour, and the base step still runs when navigation is
 * skipped.
 */
using System;
using System.Threading.Tasks;

using LocalyticsXamarin.Forms;

using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.PageModels.Notifications.Abstractions;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels.Notifications
{
    public class LegacyMaintenanceNotificationViewModel : NotificationViewModelBase<DalleVik.Portable.Models.Notifications.LegacyMaintenanceNotification>
    {
        private readonly INavigationService navigationService;
        private readonly IMaintenanceReminderService maintenanceReminderService;

        public LegacyMaintenanceNotificationViewModel(INavigationService navigationService,
                                                      IMaintenanceReminderService maintenanceReminderService,
                                                      ILocalyticsXamarinForms localyticsXamarinForms,
                                                      INotificationService notificationService,
                                                      DalleVik.Portable.Models.Notifications.LegacyMaintenanceNotification entity)
            : base(localyticsXamarinForms, notificationService, entity)
        {
            this.navigationService = navigationService;
            this.maintenanceReminderService = maintenanceReminderService;
        }

        protected override async Task OnTappedAsync()
        {
            await this.OnMaintenanceNotificationTappedAsync();
            await base.OnTappedAsync();
        }

        private async Task OnMaintenanceNotificationTappedAsync()
        {
            // A null entity or a null or empty reminder id ends the lookup silently; OnTappedAsync
            // then still runs the base tap logic.
            if (string.IsNullOrEmpty(this.Entity?.MaintenanceReminderId))
            {
                return;
            }

            var maintenanceReminder = await maintenanceReminderService.GetById(this.Entity.MaintenanceReminderId, false);
            // An id that matches no reminder also skips navigation, rather than opening the page
            // without data.
            if (maintenanceReminder == null)
            {
                return;
            }

            // The fetched reminder object, not its id, is the page's navigation parameter.
            await this.navigationService.NavigateTo<ServiceAlertPageModel>(maintenanceReminder);
        }
    }
}
