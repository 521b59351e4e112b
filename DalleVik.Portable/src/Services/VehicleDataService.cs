/*
 * Keeps a vehicle's data in step between the remote vehicle data service and the local vehicle
 * repository. GetLatest fetches both copies and keeps the remote one only when it is newer. It
 * also refreshes the address by reverse geocoding when the location changed or no address is
 * known. Get returns that result without saving it. Update also upserts the vehicle and publishes
 * VehicleDataUpdatedMessage when the remote copy won, and Post sends data with a VIN to the remote
 * service.
 */
using System;
using System.Threading.Tasks;
using MQTTnet;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable.Services
{
    public class VehicleDataService : IVehicleDataService, IEnableLogger
    {
        private readonly IVehicleDataServiceClient vehicleDataServiceClient;
        private readonly IRepository<Vehicle> vehicleRepository;
        private readonly IEventHub eventHub;
        private readonly IGeocodeService geocodeService;

        public VehicleDataService(IVehicleDataServiceClient vehicleDataServiceClient,
                                  IRepository<Vehicle> vehicleRepository,
                                  IEventHub eventHub,
                                  IGeocodeService geocodeService)
        {
            this.vehicleDataServiceClient = vehicleDataServiceClient;
            this.vehicleRepository = vehicleRepository;
            this.eventHub = eventHub;
            this.geocodeService = geocodeService;
        }

        public async Task<VehicleData> Get(Guid vehicleGuid)
        {
            var (vehicle, shouldUpdate) = await GetLatest(vehicleGuid);

            return vehicle?.VehicleData;
        }

        public async Task<VehicleData> Update(Guid vehicleGuid)
        {
            VehicleData vehicleData = null;

            // Any exception from the fetch, save or publish is logged below and turns into a null
            // result.
            try
            {
                var (vehicle, shouldUpdate) = await GetLatest(vehicleGuid);

                if (shouldUpdate)
                {
                    await vehicleRepository.Upsert(vehicle, false, false, enableSchemaCheck: true);

                    eventHub.Publish(new VehicleDataUpdatedMessage(vehicle));
                }

                vehicleData = vehicle.VehicleData;
            }
            catch(Exception ex)
            {
                this.Log().Error(ex, "Failed to Update vehicle data.");
            }

            return vehicleData;
        }

        public async Task Post(Guid vehicleGuid, string vin, VehicleData data)
        {
            await vehicleDataServiceClient.Post(vehicleGuid.ToString(), new VehicleDataDto(data, vin));
        }

        /// <summary>
        /// Returns the repository vehicle, or null if none is stored, and whether remote data
        /// replaced its VehicleData. Remote data is fetched even for a vehicle that is not stored
        /// locally.
        /// </summary>
        private async Task<(Vehicle, bool)> GetLatest(Guid vehicleGuid)
        {
            var remoteData = await vehicleDataServiceClient.Get(vehicleGuid.ToString());

            var vehicle = await vehicleRepository.Get(vehicleGuid.ToString());
            var localData = vehicle?.VehicleData;

            // A vehicle missing from the repository never takes remote data, since there is
            // nothing to attach it to.
            var shouldTakeRemote = vehicle != null && ShouldTakeRemoteVehicleData(remoteData, localData);

            if (shouldTakeRemote)
            {
                vehicle.VehicleData = remoteData;
            }

            // If location has changed or existing address is null
            if ((remoteData?.Location != null && !remoteData.Location.Equals(localData?.Location)) || (vehicle?.VehicleData != null && vehicle.VehicleData.Address == null))
            {
                // The lookup uses the current VehicleData location, which is the remote one when
                // it was just taken. A failed lookup only logs a warning and leaves Address as it
                // was. When remote data did not win, the new address is returned but Update does
                // not save it.
                try
                {
                    // Get the new address
                    var location = await geocodeService.ReverseGeocode(vehicle.VehicleData.Location);

                    // Re-assign new address on latest vehicle data
                    vehicle.VehicleData.Address = location;
                }
                catch (Exception ex)
                {
                    this.Log().Warn(ex, "Error reverse geocoding vehicle location.");
                }
            }

            return (vehicle, shouldTakeRemote);
        }

        /// <summary>
        /// Example: remote 10:05 against local 10:00 gives true. Equal timestamps give false
        /// because the comparison is strict.
        /// </summary>
        private static bool ShouldTakeRemoteVehicleData(VehicleData remoteData, VehicleData localData)
        {
            // No remote data, ignore
            if (remoteData == null)
            {
                return false;
            }

            // No local data, take the remote data.
            if (localData == null)
            {
                return true;
            }

            // Cannot trust remote data without timestamp
            if (!remoteData.Timestamp.HasValue)
            {
                return false;
            }

            // Our local data may not have a timestamp, so default it to the current sync time
            if (!localData.Timestamp.HasValue)
            {
                // This writes into the local VehicleData object itself, so the filled-in timestamp
                // stays on it. Remote data then wins only if it is later than this sync time.
                localData.Timestamp = SyncTime.UtcNow;
            }

            // Keep the newer value
            return remoteData.Timestamp.Value > localData.Timestamp.Value;
        }
    }
}
