/*
 * Fetches a vehicle's RideCommand+ subscriptions and stores them on the vehicle's connected data.
 * It does this only when the vehicle has a VIN, a vehicle policy and the "view_subscriptions"
 * permission. The location service answers the permission check and the subscription client
 * performs the request. Any exception raised here is logged as a warning, and the list built so
 * far is returned instead of being thrown to the caller.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.RideCommandPlus;
using Splat;
using System;
namespace DalleVik.Portable.Services.RideCommandPlus
{
    public class RcpSubscriptionService : IRcpSubscriptionService, IEnableLogger
    {
        private readonly IRcpSubscriptionServiceClient rcpSubscriptionServiceClient;
        private readonly IConnectedVehicleLocationService connectedVehicleLocationService;
        private bool showDebugInfo;

        public RcpSubscriptionService(IRcpSubscriptionServiceClient rcpSubscriptionServiceClient, IConnectedVehicleLocationService connectedVehicleLocationService)
        {
            this.rcpSubscriptionServiceClient = rcpSubscriptionServiceClient;
            this.connectedVehicleLocationService = connectedVehicleLocationService;
        }

        /// <summary>
        /// Returns an empty list for a null vehicle, an empty VIN, a missing policy or a denied
        /// permission. In those cases the subscriptions already stored on the vehicle are left
        /// untouched.
        /// </summary>
        public async Task<IEnumerable<RcpSubscription>> GetAndUpdateAsync(Vehicle vehicle)
        {
            var result = new List<RcpSubscription>();
            if (string.IsNullOrEmpty(vehicle?.Vin))
            {
                return result;
            }
            try
            {
                var canRequest = true;
                if (vehicle.ConnectedVehicleData?.VehiclePolicy == null)
                {
                    canRequest = false;
                }
                else if (!await this.connectedVehicleLocationService.HasConnectedVehiclePermission(vehicle, "view_subscriptions", true))
                {
                    canRequest = false;
                }
                if (canRequest)
                {
                    // The client returns an empty list rather than throwing when its request
                    // fails, so a failed fetch replaces the stored subscriptions with an empty
                    // list.
                    result = await this.rcpSubscriptionServiceClient.Get(vehicle.Vin);
                    if (vehicle.ConnectedVehicleData != null)
                    {
                        vehicle.ConnectedVehicleData.RideCommandPlusSubscriptions = result;
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, $"Failed to retrieve RideCommand+ subscription for vehicle '{vehicle?.Vin}'.");
            }
            return result;
        }
    }
}
