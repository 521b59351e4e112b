/*
 * Handles a low battery push by selecting the garage vehicle whose VIN matches and then going back
 * one step in navigation.
 */
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.Services;
using System.Linq;
using System.Threading.Tasks;

namespace DalleVik.Portable.Models.Notifications.PushNotificationHandlers
{
    public class LowBatteryPushNotificationHandler : ILowBatteryPushNotificationHandler
    {
        private readonly INavigationService navigationService;
        private readonly IGarageService garageService;

        public LowBatteryPushNotificationHandler(INavigationService navigationService, IGarageService garageService)
        {
            this.navigationService = navigationService;
            this.garageService = garageService;
        }

        public async Task HandleAsync(LowBatteryNotification notification)
        {
            // The lookup is an exact VIN match over the in-memory garage members. With no matching
            // vehicle, neither the selection nor the navigation changes.
            var garageMember = garageService.GarageMembers.OfType<Vehicle>().FirstOrDefault(v => v.Vin == notification.VIN);
            if (garageMember != null)
            {
                await garageService.SetSelectedGarageMember(garageMember);
                await navigationService.GoBack();
            }
        }
    }
}
