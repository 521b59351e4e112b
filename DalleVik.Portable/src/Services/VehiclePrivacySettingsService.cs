/*
 * Reads and writes a connected vehicle's two privacy flags, location services disabled and
 * telemetry disabled. Get prefers the newest remote operation with code "3001" while it is still
 * pending, otherwise falls back to the privacy settings client, and caches the result by VIN. Put
 * posts a new operation with the same code, updates the matching garage vehicle and refreshes the
 * cache. As a summary data handler, it also copies privacy flags from connected vehicle summaries
 * onto vehicles, queuing each change through the thread helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.RemoteOperations;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSummary;
using DalleVik.Portable.Services.ConnectedVehicle;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable.Services
{
    public class VehiclePrivacySettingsService : IVehiclePrivacySettingsService, IConnectedVehicleSummaryDataHandler, IEnableLogger
    {
        /// <summary>
        /// Set as the injected cache's Expiration in the constructor, replacing any earlier value.
        /// </summary>
        const int ExpirationDurationInMinutes = 5;

        private readonly IVehiclePrivacySettingsServiceClient vehiclePrivacySettingsServiceClient;
        private readonly IConnectedVehicleRemoteOperationsServiceClient connectedVehicleRemoteOperationsServiceClient;
        /// <summary>
        /// Resolved only when Put runs, by calling Invoke, not at construction.
        /// </summary>
        private readonly Func<IGarageService> garageService;
        private readonly IInMemoryDataCache<VehiclePrivacySettings> cache;
        private readonly IThreadInvocationHelper threadHelper;
        private readonly bool showDebugInfo = false;

        // Order of operations:  1 = first
        public int ConnectedVehicleSummaryDataOrderOfOperations => 1; 

        public VehiclePrivacySettingsService(
            IVehiclePrivacySettingsServiceClient vehiclePrivacySettingsServiceClient,
            IConnectedVehicleRemoteOperationsServiceClient connectedVehicleRemoteOperationsServiceClient,
            Func<IGarageService> garageService,
            IInMemoryDataCache<VehiclePrivacySettings> cache,
            IThreadInvocationHelper threadHelper)
        {
            this.vehiclePrivacySettingsServiceClient = vehiclePrivacySettingsServiceClient;
            this.connectedVehicleRemoteOperationsServiceClient = connectedVehicleRemoteOperationsServiceClient;
            this.garageService = garageService;
            this.cache = cache;
            this.threadHelper = threadHelper;
            this.cache.Expiration = TimeSpan.FromMinutes(ExpirationDurationInMinutes);
        }

        /// <summary>
        /// Returns null without a lookup for a null vehicle or one whose IsConnectedEquipment is
        /// not true. Unless force is true, a cached entry for the VIN is returned first.
        /// </summary>
        public async Task<VehiclePrivacySettings> Get(Vehicle vehicle, bool force = false)
        {
            if (vehicle is null || vehicle.IsConnectedEquipment != true) return null;

            var vin = vehicle.Vin;

            if (!force && cache.ContainsKey(vin))
            {
                return cache.Retrieve(vin);
            }


            var settings = default(VehiclePrivacySettings);

            try
            {
                // An empty VIN returns before anything is cached.
                if (string.IsNullOrEmpty(vin))
                {
                    this.Log().Error($"VIN cannot be null or empty {vin}");
                    return null;
                }
                
                // Only the first returned operation is examined.
                var remoteOperations = await connectedVehicleRemoteOperationsServiceClient.GetRemoteOperationsByVinAsync(vin, "3001", 1);               
                var remoteOperation = remoteOperations?.FirstOrDefault();
                var showUnprocessedMechPrivacySettings = showDebugInfo;
                // Values from the operation are used only while it is pending and not reported as
                // failed. Any other state, or no operation at all, sends the lookup to the privacy
                // settings client.
                if (remoteOperation != null && ((remoteOperation.IsRemoteOperationStatusPending() == true) && (remoteOperation.IsRemoteOperationStatusFailure() != true)))
                {
                    var locationServicesDisabled = remoteOperation.Properties.GetPropertyValue<bool>("LocationServicesDisabled");
                    var telemetryDisabled = remoteOperation.Properties.GetPropertyValue<bool>("TelemetryDisabled");
                    
                    if (showDebugInfo && showUnprocessedMechPrivacySettings)  { Console.WriteLine($"CV Service provided unprocessed Mech Privacy Settings:  {locationServicesDisabled};{telemetryDisabled}"); }

                    settings = new VehiclePrivacySettings
                    {
                        Vin = vin,
                        LocationServicesDisabled = locationServicesDisabled,
                        TelemetryDisabled = telemetryDisabled
                    };
                }
                else
                {
                    this.Log().Warn($"No remote operations privacy settings defined for Vehicle '{vin}' - retrieving privacy settings from client. ");
                    // This client returns null on Unauthorized or empty content and throws on
                    // other error statuses, which the catch below logs.
                    settings = await vehiclePrivacySettingsServiceClient.Get(vin);
                    if (showDebugInfo && showUnprocessedMechPrivacySettings && settings != null)
                    {
                        Console.WriteLine($"Mech Service provided processed Privacy Settings:  {settings.LocationServicesDisabled};{settings.TelemetryDisabled}");
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to retrieve Privacy Settings.");
            }

            // Whatever was obtained is stored, including null after a fallback miss or a logged
            // exception.
            cache.Store(vin, settings);
            return settings;
        }

        /// <summary>
        /// Posts the flags as a remote operation stamped with the current UTC time. It then sets
        /// PrivacySettings on the garage vehicle with the matching VIN and caches the settings. If
        /// the post throws, neither the vehicle nor the cache is changed.
        /// </summary>
        public async Task Put(VehiclePrivacySettings settings)
        {
            var props = new Dictionary<string, object>
            {
                {"locationServicesDisabled", settings.LocationServicesDisabled},
                {"telemetryDisabled", settings.TelemetryDisabled}
            };
            
            await connectedVehicleRemoteOperationsServiceClient.PostRemoteOperationsAsync(settings.Vin, "3001", DateTime.UtcNow, props, CancellationToken.None);

            var vehicle = garageService.Invoke().GarageMembers.OfType<Vehicle>().FirstOrDefault(v => v.Vin == settings.Vin);
            vehicle.PrivacySettings = settings;

            cache.Store(settings.Vin, settings);
        }

        /// <summary>
        /// Requests are handled one at a time, in order. A request is skipped if it has no vehicle,
        /// if GetPrivacySettings is false, or if no summary's Vin equals the vehicle's VIN. Only an
        /// explicit true applies the matching summary.
        /// </summary>
        public async Task ApplyConnectedVehicleSummaryData(IEnumerable<ConnectedVehicleSummaryRequest> vehicleSummaryRequests, IEnumerable<ConnectedVehicleSummary> vehicleSummaries)
        {
            foreach (var summaryRequest in vehicleSummaryRequests)
            {
                if (summaryRequest.Vehicle == null)
                {
                    Console.WriteLine($"ERROR: {nameof(ApplyConnectedVehicleSummaryData)} - Vehicle Summary request does not contain a Vehicle; will not be processsed. ({this})");
                    continue;
                }

                var vehicleSummary = default(ConnectedVehicleSummary);
                if (summaryRequest.GetPrivacySettings == false)
                {
                    if (showDebugInfo) { Console.WriteLine($" - {nameof(ApplyConnectedVehicleSummaryData)} found GetPrivacySettings is set to no get {summaryRequest.GetPrivacySettings}; don't do anything.  ({this})"); }
                    continue;
                }

                // The first summary whose Vin equals the vehicle's VIN is used; later duplicates
                // are ignored.
                vehicleSummary = vehicleSummaries.FirstOrDefault(a => a.Vin.Equals(summaryRequest.Vehicle.Vin));
                if (vehicleSummary == null)
                {
                    if (showDebugInfo) { Console.WriteLine($" - {nameof(ApplyConnectedVehicleSummaryData)}: no vehicle summary data for Vehicle VIN {summaryRequest.Vehicle.Vin} - user does not have access (probably)....moving on.  ({this})"); }
                    continue;
                }

                if (summaryRequest.GetPrivacySettings == true)
                {
                    await ApplyConnectedVehicleSummaryData(summaryRequest.Vehicle, vehicleSummary);
                }
            }
        }

        /// <summary>
        /// Changes apply only when both the vehicle's current settings and the incoming ones exist.
        /// Each flag that differs is queued separately through threadHelper.BeginInvoke. The
        /// returned task is already complete and does not track those queued updates.
        /// </summary>
        public Task ApplyConnectedVehicleSummaryData(Vehicle vehicle, ConnectedVehicleSummary vehicleSummary)
        {
            var vehiclePrivacySettings = vehicle.ConnectedVehicleData?.VehiclePrivacySettings;
            var incomingPrivacySettings = vehicleSummary?.VehiclePrivacySettings;

            if ((vehiclePrivacySettings != null) && (incomingPrivacySettings != null))
            {
                if (vehiclePrivacySettings.TelemetryDisabled != incomingPrivacySettings.TelemetryDisabled)
                {
                    // The queued action reads vehicle.ConnectedVehicleData again when it runs and
                    // writes the incoming value into that object.
                    threadHelper.BeginInvoke(() =>
                    {
                        vehicle.ConnectedVehicleData.VehiclePrivacySettings.TelemetryDisabled = incomingPrivacySettings.TelemetryDisabled;
                    });
                }

                if (vehiclePrivacySettings.LocationServicesDisabled != incomingPrivacySettings.LocationServicesDisabled)
                {
                    threadHelper.BeginInvoke(() =>
                    {
                        vehicle.ConnectedVehicleData.VehiclePrivacySettings.LocationServicesDisabled = incomingPrivacySettings.LocationServicesDisabled;
                    });
                }
            }

            return Task.CompletedTask;
        }
    }
}
