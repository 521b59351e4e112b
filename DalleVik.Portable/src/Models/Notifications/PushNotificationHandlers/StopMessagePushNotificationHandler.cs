/*
 * Handles a stop message push by opening the check-in contacts page for the rider named in the
 * notification.
 */
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.PageModels.Notifications;
using DalleVik.Portable.Services;
using System.Threading.Tasks;

namespace DalleVik.Portable.Models.Notifications.PushNotificationHandlers
{
    public class StopMessagePushNotificationHandler : IStopMessagePushNotificationHandler
    {
        private readonly INavigationService navigationService;

        public StopMessagePushNotificationHandler(INavigationService navigationService)
        {
            this.navigationService = navigationService;
        }

        public async Task HandleAsync(StopMessageNotification notification)
        {
            // FromPageModelType carries the notifications page model's name as a string. RiderId
            // is passed exactly as it arrives, with no null check.
            var navParams = new NavigationParameters
            {
                { "RiderId", notification.RiderId },
                { "FromPageModelType", nameof(NotificationsPageModel) },
            };
            await navigationService.NavigateTo<CheckInContactsPageModel>(navParams);
        }
    }
}
