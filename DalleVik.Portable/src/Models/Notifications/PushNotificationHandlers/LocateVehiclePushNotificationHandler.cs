using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Services;
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.Models.Notifications.PushNotificationHandlers
{
    /// <summary>
    /// Shared flow for notifications that carry a vehicle position: resolve the vehicle by VIN,
    /// merge in a newer pushed location, then have the map locate it.
    /// </summary>
    public abstract class LocateVehiclePushNotificationHandler
    {
        private readonly IGarageService garageService;
        private readonly IEventHub eventHub;
        private readonly IMainMapController mapController;
        private readonly INavigationService navigationService;

        public LocateVehiclePushNotificationHandler(
            IGarageService garageService,
            IEventHub eventHub,
            IMainMapController mapController,
            INavigationService navigationService)
        {
            this.garageService = garageService;
            this.eventHub = eventHub;
            this.mapController = mapController;
            this.navigationService = navigationService;
        }

        protected async Task OnHandleAsync(VehicleLocationNotificationBase notification)
        {
            if (string.IsNullOrEmpty(notification.VIN))
            {
                return;
            }

            var garageMember = await garageService.GetVehicleByVIN(notification.VIN);
            if (garageMember == null)
            {
                return;
            }

            // This runs before the location check. A position that arrives only in the push can
            // therefore make a vehicle with no stored location locatable.
            await UpdateLocationOptimistically(garageMember, notification);
            if ((garageMember?.VehicleData?.Location == null) && (garageMember?.ConnectedVehicleData?.LastRecordedLocation == null))
            {
                return;
            }

            await mapController.LocateVehicles(garageMember);
        }

        /// <summary>
        /// This is a little set of hacks to optimistically update the vehicle location to the latest from the push notification.
        /// The garageMember was fetched from local via GarageService.GetVehicleByVIN. However, this object does not contain the latest location,
        /// as even when syncing with the backend, we intentionally do not sync location. This sync would be problematic due to the lack of
        /// any synchronization model for update or delete of our location. In this context, one client wins as the backend is written very poorly
        /// Thus, when our push contains a location which is more recent than the object we have from garage service local, we set a new location
        /// for the vehicle and then going forward save that location change to local db. We do not yet alert the MainMapController, that right
        /// action happens in the calling code after these actions.
        /// </summary>
        private async Task UpdateLocationOptimistically(
            Vehicle vehicle,
            VehicleLocationNotificationBase notification)
        {
            bool setLocation = false;
            // There is nothing to store or compare when neither side has a location.
            if (vehicle?.VehicleData?.Location == null && notification?.Location == null)
            {
                return;
            }

            // With no VehicleData at all, the pushed location is taken without any timestamp
            // comparison.
            if (vehicle?.VehicleData == null)
            {
                vehicle.VehicleData = new VehicleData
                {
                    Location = new Position(notification.Location.HasValue ? (Position)notification.Location.Value : null)
                };
                setLocation = true;
            }
            else if (notification.Location.HasValue && notification.TimeStamp > vehicle?.VehicleData?.Timestamp)
            {
                // The comparison is strict. Stored data stamped T keeps its location for a push
                // stamped T, and is replaced by a push stamped T plus one second.
                vehicle.VehicleData.Location = new Position(notification.Location.HasValue ? (Position)notification.Location.Value : null);
                setLocation = true;
            }

            // Only a changed location is written back, and it replaces the stored record rather
            // than merging into it.
            if (setLocation)
            {
                // failure to update the vehicle would not break the flow, it would simply delay the update needling for another call
                try { await garageService.UpsertVehicle(vehicle, true, false, false); } catch { }
            }
        }
    }
}
