/*
 * Handles an SOS alert push with the shared locate-vehicle flow of
 * LocateVehiclePushNotificationHandler and adds no behaviour of its own.
 */
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.Services;
using System.Threading.Tasks;

namespace DalleVik.Portable.Models.Notifications.PushNotificationHandlers
{
    public class SOSAlertPushNotificationHandler : LocateVehiclePushNotificationHandler, ISOSAlertPushNotificationHandler
    {
        public SOSAlertPushNotificationHandler(
            IGarageService garageService,
            IEventHub eventHub,
            IMainMapController mapController,
            INavigationService navigationService)
            : base(garageService, eventHub, mapController, navigationService)
        {
        }

        /// <summary>
        /// Unlike the bump alert handler, this does not refresh the active alerts before locating
        /// the vehicle.
        /// </summary>
        public Task HandleAsync(SOSAlertNotification notification)
        {
            return OnHandleAsync(notification);
        }
    }
}
