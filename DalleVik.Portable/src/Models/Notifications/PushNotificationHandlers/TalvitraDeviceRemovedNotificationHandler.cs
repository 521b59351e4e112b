/*
 * Handles a device-removed push by selecting the garage vehicle with the notified VIN and asking
 * the map controller to locate it from whatever location data it still holds.
 */
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.Services;
using System.Threading.Tasks;

namespace DalleVik.Portable.Models.Notifications.PushNotificationHandlers
{
    public class TalvitraDeviceRemovedNotificationHandler : ITalvitraDeviceRemovedNotificationHandler
    {
        private readonly IGarageService garageService;
        private readonly IMainMapController mapController;

        public TalvitraDeviceRemovedNotificationHandler(IGarageService garageService, IMainMapController mapController)
        {
            this.garageService = garageService;
            this.mapController = mapController;
        }

        public async Task HandleAsync(TalvitraDeviceRemovedNotification notification)
        {
            if (string.IsNullOrEmpty(notification.VIN))
            {
                return;
            }

            // The vehicle comes from GarageService.GetVehicleByVIN. An empty VIN or no match ends
            // the handler before anything changes.
            var garageMember = await garageService.GetVehicleByVIN(notification.VIN);
            if (garageMember == null)
            {
                return;
            }

            // Talvitra device has been removed, reset location to last recorded position through service data
            await garageService.SetSelectedGarageMember(garageMember);
            // The map call is skipped when neither the vehicle data location nor the connected
            // vehicle's last recorded location is set. By that point the selection has already
            // been changed.
            if ((garageMember?.VehicleData?.Location == null) && (garageMember?.ConnectedVehicleData?.LastRecordedLocation == null))
            {
                return;
            }

            await mapController.LocateVehicles(garageMember);
        }
    }
}
