/*
 * Handles a mileage based maintenance push by selecting the garage vehicle with the matching VIN
 * and opening the upcoming maintenance page.
 */
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using System.Linq;
using System.Threading.Tasks;

namespace DalleVik.Portable.Models.Notifications.PushNotificationHandlers
{
    public class MileageBasedMaintenanceNotificationHandler : IMileageBasedMaintenanceNotificationHandler
    {
        private readonly INavigationService navigationService;
        private readonly IGarageService garageService;

        public MileageBasedMaintenanceNotificationHandler(INavigationService navigationService, IGarageService garageService)
        {
            this.navigationService = navigationService;
            this.garageService = garageService;
        }

        public async Task HandleAsync(MileageBasedMaintenanceNotification notification)
        {
            var garageMember = garageService.GarageMembers.OfType<Vehicle>().FirstOrDefault(v => v.Vin == notification.VIN);
            if (garageMember != null)
            {
                // The selection is set before navigating, so the maintenance page opens with that
                // vehicle already chosen. With no matching vehicle in the garage, the notification
                // is ignored.
                await garageService.SetSelectedGarageMember(garageMember);
                await navigationService.NavigateTo<UpcomingMaintPageModel>();
            }
        }
    }
}
