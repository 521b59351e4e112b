/*
 * Asks a connected-vehicle client about vehicles and writes the answers back onto the Vehicle
 * objects, logging a warning instead of throwing when a call fails. Connected status is fetched in
 * one batch for every vehicle with a VIN, and the single-vehicle method routes through that batch
 * path. Eligibility responses are kept in an in-memory cache keyed by VIN, with the expiration set
 * at construction, unless the caller forces a refresh. An operation inventory is reduced to a
 * software version name and a short-format update time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.DeviceManagement;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable.Services
{
    public class ConnectedVehicleDeviceManagementService : IConnectedVehicleDeviceManagementService, IEnableLogger
    {
        /// <summary>
        /// Minutes an eligibility response stays cached; applied to the cache's Expiration in the
        /// constructor.
        /// </summary>
        private const int ExpirationDurationInMinutes = 10;

        private readonly IConnectedVehicleServiceClient connectedVehicleServiceClient;
        private readonly IInMemoryDataCache<ConnectedDeviceResponse> cache;

        private bool showDebugInfo = false;

        public ConnectedVehicleDeviceManagementService(IConnectedVehicleServiceClient connectedVehicleServiceClient, IInMemoryDataCache<ConnectedDeviceResponse> cache)
        {
            this.connectedVehicleServiceClient = connectedVehicleServiceClient;
            this.cache = cache;
            // This sets Expiration on the injected cache object itself, so the ten-minute window
            // applies to every entry stored through it.
            this.cache.Expiration = TimeSpan.FromMinutes(ExpirationDurationInMinutes);
        }

        public async Task GetVehiclesConnectedStatus(IEnumerable<IGarageable> garageItems)
        {
            // Only Vehicle items take part and other garage items are ignored; this query is
            // deferred and is enumerated again in the matching loop below.
            var vehicles = garageItems.Where(x => x is Vehicle).Cast<Vehicle>();

            var vinList = vehicles.Where(each => !string.IsNullOrWhiteSpace(each.Vin))
                .Select(each => each.Vin)
                .ToList();

            // With no usable VIN the client is never called.
            if (vinList.Count() <= 0)
            {
                return;
            }

            try
            {
                var connectedStatusList = await connectedVehicleServiceClient.GetVehiclesConnectedStatus(vinList);

                foreach (var connectedResponse in connectedStatusList)
                {
                    // Matching is by exact VIN string, so vehicles sharing a VIN all get the same
                    // flag, and a vehicle with no matching response keeps its previous value.
                    foreach (var vehicle in vehicles.Where(vehicle => vehicle.Vin == connectedResponse.VIN))
                    {
                        vehicle.IsConnectedEquipment = connectedResponse.IsConnected;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure from the client is swallowed here, so callers only see that no flags
                // changed.
                this.Log().Warn($"Failed to retrieve connected status for {vinList.Count()} vehicles.  {ex.Message}");
            }
        }

        public async Task GetVehicleConnectedStatus(Vehicle vehicle)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(vehicle.Vin))
                {
                    // The vehicle is wrapped in a one-item list so the batch method does the work;
                    // a blank VIN means no call.
                    await GetVehiclesConnectedStatus(new List<IGarageable> { vehicle });
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn($"Failed to retrieve connected status for vin '{vehicle.Vin}'.  {ex.Message}");
            }
        }

        public async Task<OperationInventory> GetVehicleOperations(string vin)
        {
            if (!string.IsNullOrWhiteSpace(vin))
            {
                try
                {
                    var operationInventoryResponse = await connectedVehicleServiceClient.GetOperationInventoryByVehicle(vin);
                    if (operationInventoryResponse != null)
                    {
                        // Takes the last component of the first inventory; if either lookup yields
                        // null, the resulting exception is caught below and the method returns
                        // null.
                        var component = operationInventoryResponse.Inventories.FirstOrDefault().Components.LastOrDefault();

                        // DateTime.Parse uses the current culture, and a string it cannot read
                        // also ends in the catch.
                        var updatedTime = DateTime.Parse(operationInventoryResponse.UpdateTime);
                        var updatedTimeShortDateFormat = updatedTime.ToShortDateFormat();

                        // A non-blank target version name wins over the component's own version
                        // name.
                        if (!string.IsNullOrWhiteSpace(component.UpdateContent.TargetComponentVersionName))
                            return new OperationInventory { SoftwareVersion = component.UpdateContent.TargetComponentVersionName, UpdatedTime = updatedTimeShortDateFormat };
                        else
                            return new OperationInventory { SoftwareVersion = component.ComponentVersionName, UpdatedTime = updatedTimeShortDateFormat };
                    }
                }
                catch(Exception ex)
                {
                    this.Log().Warn($"Failed to retrieve vehicle operations for vin '{vin}'. {ex.Message}");
                }
            }
            // Null covers a blank VIN, a null response and any caught failure alike.
            return null;
        }

        public async Task GetVehicleEligibilityStatus(Vehicle vehicle, bool forceUpdate = false)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(vehicle.Vin) || !string.IsNullOrWhiteSpace(vehicle.Model))
                {
                    ConnectedDeviceResponse connectedResponse = null;

                    // The cache is read only when not forced; a forced call always asks the client
                    // and overwrites the cached entry on success.
                    if (!forceUpdate && cache.ContainsKey(vehicle.Vin))
                    {
                        connectedResponse = cache.Retrieve(vehicle.Vin);
                    }
                    else
                    {
                        connectedResponse = await connectedVehicleServiceClient.GetVehicleEligibilityStatus(vehicle.Vin, vehicle.ModelId);

                        // Null responses are not cached, so the next call asks the client again.
                        if (connectedResponse != null)
                        {
                            cache.Store(vehicle.Vin, connectedResponse);
                        }
                    }

                    if (connectedResponse != null)
                    {
                        // Only Connected sets the eligibility flag and only Disconnected sets the
                        // disconnected flag; any other status clears both.
                        var isConnectedEligible = connectedResponse.Status == ConnectedDeviceEligibilityEnum.Connected;
                        var isDisconnected = connectedResponse.Status == ConnectedDeviceEligibilityEnum.Disconnected;

                        // Each property is written only when its value actually changes.
                        if (vehicle.IsConnectedEligible != isConnectedEligible)
                        {
                            vehicle.IsConnectedEligible = isConnectedEligible;
                        }
                        if(vehicle.ConnectedVehicleData.IsPluginDeviceDisconnected != isDisconnected)
                        {
                            vehicle.ConnectedVehicleData.IsPluginDeviceDisconnected = isDisconnected;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn($"Failed to retrieve eligibility status for vin '{vehicle.Vin}'.  {ex.Message}");
            }
        }
    }
}
