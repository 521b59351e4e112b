/*
 * Handles bump alerts and geofence breaches the same way. It refreshes the active alerts for
 * connected vehicles and, alongside that, runs the shared locate-vehicle flow of the base class.
 * That flow updates the vehicle's stored location from the push when the push is newer, then asks
 * the map controller to locate the vehicle.
 */
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.Services;
using System.Threading.Tasks;

namespace DalleVik.Portable.Models.Notifications.PushNotificationHandlers
{
    public class LocationBumpAlertPushNotificationHandler : LocateVehiclePushNotificationHandler, ILocationBumpAlertPushNotificationHandler
    {
        private readonly IActiveAlertStateService activeAlertStateService;

        public LocationBumpAlertPushNotificationHandler(
            IGarageService garageService,
            IEventHub eventHub,
            IMainMapController mapController,
            INavigationService navigationService,
            IActiveAlertStateService activeAlertStateService)
            : base(garageService, eventHub, mapController, navigationService)
        {
            this.activeAlertStateService = activeAlertStateService;
        }

        public Task HandleAsync(BumpAlertNotification notification)
        {
            // Both tasks start at once, and the returned task completes when both have finished. A
            // fault in either one surfaces through Task.WhenAll.
            return Task.WhenAll(
                activeAlertStateService.GetActiveAlertsForConnectedVehicles(),
                OnHandleAsync(notification));
        }

        public Task HandleAsync(GeofenceBreachNotification notification)
        {
            return Task.WhenAll(
                activeAlertStateService.GetActiveAlertsForConnectedVehicles(),
                OnHandleAsync(notification));
        }
    }
}
