/*
 * Fills a vehicle with connected-vehicle data after synchronization by calling its services one
 * after another. A null model or one without a VIN is logged and skipped. Location, active alerts
 * and security settings are fetched only when the feature service enables connected-vehicle
 * location, while the health update runs for every valid model. Each call is awaited in turn, and
 * any exception ends the run with a warning rather than propagating, so a service is not called
 * once an earlier one has thrown.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Common;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.ConnectedVehicle;
using Splat;

namespace DalleVik.Portable.Synchronizer2.ExtendedDataResolvers
{
    public class VehicleExtendedDataResolver : ISynchronizableWithExtendedDataResolver<Vehicle>, IEnableLogger
    {
        private readonly IConnectedVehicleHealthService connectedVehicleHealthService;
        private readonly IConnectedVehicleLocationService connectedVehicleLocationService;
        private readonly IConnectedVehicleActiveAlertService connectedVehicleActiveAlertService;
        private readonly IConnectedVehicleSecuritySettingsService connectedVehicleSecuritySettingsService;
        private readonly IFeatureService featureService;
        
        public VehicleExtendedDataResolver(
            IConnectedVehicleHealthService connectedVehicleHealthService,
            IConnectedVehicleLocationService connectedVehicleLocationService,
            IConnectedVehicleActiveAlertService connectedVehicleActiveAlertService, 
            IConnectedVehicleSecuritySettingsService connectedVehicleSecuritySettingsService,
            IFeatureService featureService)
        {
            this.connectedVehicleHealthService = connectedVehicleHealthService;
            this.connectedVehicleLocationService = connectedVehicleLocationService;
            this.connectedVehicleActiveAlertService = connectedVehicleActiveAlertService;
            this.connectedVehicleSecuritySettingsService = connectedVehicleSecuritySettingsService;
            this.featureService = featureService;
        }
        
        public async Task SynchronizeExtendedDataToModelAsync(Vehicle model)
        {
            try
            {
                // Returns quietly; the warning for an invalid model is written inside
                // ValidateModel.
                if (!ValidateModel(model))
                {
                    return;
                }

                // All three calls below are gated by this one location flag.
                if (featureService.IsConnectedVehicleLocationEnabled())
                {
                    await UpdateLocations(model);
                    await UpdateActiveAlerts(model);
                    await UpdateSecuritySettings(model);
                }
                // Runs whether or not the location flag is set, after the gated calls when they
                // run.
                await UpdateConnectedVehicleData(model);
            }
            catch (Exception e)
            {
                // Swallows the failure so it does not reach the caller; only the message is
                // logged, not the stack trace.
                this.Log().Warn($"Failed to synchronize extended data for vehicle '{model.Guid}'.  {e.Message}");
            }
        }

        private bool ValidateModel(Vehicle model)
        {
            // Rejects a null model or a null or empty VIN; the two cases differ only in the
            // exception type written to the log.
            if (model == null || string.IsNullOrEmpty(model?.Vin))
            {
                var exception = model == null
                    ? new ArgumentNullException(nameof(model))
                    : new ArgumentException($"Failed to validate vehicle '{model.Guid}' - no VIN specified.");
                
                // The exception is logged as a warning, never thrown.
                this.Log().Warn(exception);
                
                return false;
            }

            return true;
        }

        private async Task UpdateSecuritySettings(Vehicle model)
        {
            await connectedVehicleSecuritySettingsService.UpdateAndGetAsync(model, false);
        }

        private async Task UpdateActiveAlerts(Vehicle model)
        {
            await connectedVehicleActiveAlertService.UpdateAndGetAsync(model, null, null, false);
        }
        
        private async Task UpdateLocations(Vehicle model)
        {
            await connectedVehicleLocationService.UpdateAndGetAsync(model, false, false);
        }
        
        private async Task UpdateConnectedVehicleData(Vehicle model)
        {
            await connectedVehicleHealthService.UpdateAndGetAsync(model);
        }
    }
}
