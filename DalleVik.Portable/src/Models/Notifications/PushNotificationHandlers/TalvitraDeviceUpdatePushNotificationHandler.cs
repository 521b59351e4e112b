/*
 * Handles a device update push by opening the OTAUpdatePageModel page for the CMSID carried in the
 * notification.
 */
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.PageModels.Notifications;
using DalleVik.Portable.Services;
using System.Threading.Tasks;

namespace DalleVik.Portable.Models.Notifications.PushNotificationHandlers
{
    public class TalvitraDeviceUpdatePushNotificationHandler : ITalvitraDeviceUpdatePushNotificationHandler
    {
        private readonly INavigationService navigationService;

        public TalvitraDeviceUpdatePushNotificationHandler(INavigationService navigationService)
        {
            this.navigationService = navigationService;
        }

        public async Task HandleAsync(TalvitraDeviceUpdatedNotification notification)
        {
            // A null, empty or whitespace-only CMSID ends the handler without navigating.
            if (string.IsNullOrWhiteSpace(notification.CMSID))
            {
                return;
            }

            // The CMSID string itself is the navigation parameter, rather than a
            // NavigationParameters dictionary.
            await navigationService.NavigateTo<OTAUpdatePageModel>(notification.CMSID);
        }
    }
}
