/*
 * Handles a diagnostic trouble push notification by navigating to the diagnostic codes list page
 * through the injected navigation service.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.Models.Notifications.PushNotificationHandlers
{
    public class DiagnosticTroublePushNotificationHandler : IDiagnosticTroublePushNotificationHandler
    {
        private readonly INavigationService navigationService;

        public DiagnosticTroublePushNotificationHandler(INavigationService navigationService)
        {
            this.navigationService = navigationService;
        }

        public async Task HandleAsync(DiagnosticTroubleNotification notification)
        {
            // Every such notification leads to the same list page, whatever codes it carries.
            await navigationService.NavigateTo<DiagnosticCodesListPageModel>();
        }
    }
}
