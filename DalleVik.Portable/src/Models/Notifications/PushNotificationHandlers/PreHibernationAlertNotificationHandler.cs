/*
 * Handles a pre-hibernation alert push by selecting the garage vehicle whose VIN matches and going
 * back one step in navigation.
 */
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.Services;
using System.Linq;
using System.Threading.Tasks;

namespace DalleVik.Portable.Models.Notifications.PushNotificationHandlers
{
    public class PreHibernationAlertNotificationHandler : IPreHibernationAlertNotificationHandler
    {
        private readonly INavigationService navigationService;
        private readonly IGarageService garageService;

        public PreHibernationAlertNotificationHandler(INavigationService navigationService, IGarageService garageService)
        {
            this.navigationService = navigationService;
            this.garageService = garageService;
        }

        public async Task HandleAsync(PreHibernationAlertNotification notification)
        {
            // The lookup is an exact VIN match over the in-memory garage members. With no match,
            // the notification is ignored and navigation is left alone.
            var garageMember = garageService.GarageMembers.OfType<Vehicle>().FirstOrDefault(v => v.Vin == notification.VIN);
            if (garageMember != null)
            {
                await garageService.SetSelectedGarageMember(garageMember);
                await navigationService.GoBack();
            }
        }
    }
}
