/*
 * Handles a post ride report push by finding the ride recording for the notified trip and
 * selecting it on the main map. If the ride is not found at first, rides are synchronized once and
 * the lookup is repeated.
 */
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.Services;
using DalleVik.Portable.Synchronizer2;
using System;
using System.Threading.Tasks;

namespace DalleVik.Portable.Models.Notifications.PushNotificationHandlers
{
    public class PostRideReportPushNotificationHandler : IPostRideReportPushNotificationHandler
    {
        private readonly INavigationService navigationService;
        private readonly IMainMapController mapController;
        private readonly IRideService rideService;
        private readonly ISynchronizer synchronizer;

        public PostRideReportPushNotificationHandler(
            INavigationService navigationService,
            IMainMapController mapController,
            IRideService rideService,
            ISynchronizer synchronizer)
        {
            this.navigationService = navigationService;
            this.mapController = mapController;
            this.rideService = rideService;
            this.synchronizer = synchronizer;

        }

        public async Task HandleAsync(PostRideReportNotification notification)
        {
            RideRecording recentRide = null;

            // Any exception from either lookup or from the sync is swallowed, so the handler still
            // reaches the map call with whatever ride was found, possibly none.
            try
            {
                recentRide = await rideService.GetRide(notification.TripId, true, true);
                if (recentRide == null)
                {
                    // Sync rides once and then try getting the ride again.
                    await synchronizer.Synchronize<RideRecording>(SyncType.CVC);

                    // If we still don't have the ride, try to download it one more time.
                    recentRide = await rideService.GetRide(notification.TripId, true, true);
                }
            }
            catch
            {
            }

            // Runs even when recentRide is null, whether both lookups found nothing or an
            // exception cut them short.
            await mapController.SelectOnMap(recentRide);
        }
    }
}
