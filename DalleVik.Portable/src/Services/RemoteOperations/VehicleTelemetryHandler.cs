/*
 * Applies telemetry pushed for a garage vehicle to that vehicle's connected telemetry, whether it
 * arrives as a raw MQTT message or as a parsed command update, and saves the vehicle when any
 * value changed. Both entry points find the vehicle by VIN among the garage service's members and
 * skip vehicles without connected vehicle data. They wrap the data as TelemetryUpdate and pass it
 * to ParseIncomingTelemetryUpdate, which matches each update to a model health value by logical
 * event id. Exceptions are logged and do not propagate to the caller.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Gauge;
using DalleVik.Portable.Storage;
using DalleVik.RemoteOperations.Contracts;
using DalleVik.RemoteOperations.Models;
using DalleVik.RemoteOperations.Models.TcuPlatform;
using DalleVik.RemoteOperations.Services.Platforms;
using Splat;

namespace DalleVik.Portable.Services.RemoteOperations
{
    public partial class VehicleTelemetryHandler : IRemoteOpsMessageHandler, IEnableLogger
    {
        private readonly IGarageService garageService;
        private readonly IActiveAlertStateService activeAlertStateService;
        private readonly IRepository<Vehicle> vehicleRepository;
        private bool showDebugInfo = true;

        /// <summary>
        /// The key is the name of the Telemetry enum member, so renaming that member changes
        /// which operation this handler answers to.
        /// </summary>
        public string OperationKey => nameof(TcuSubscriptionArgs.TcuSubscriptionOperations.Telemetry);

        public VehicleTelemetryHandler(
            IGarageService garageService,
            IActiveAlertStateService activeAlertStateService,
            IRepository<Vehicle> vehicleRepository)
        {
            this.garageService = garageService;
            this.activeAlertStateService = activeAlertStateService;
            this.vehicleRepository = vehicleRepository;
        }

        public async Task ProcessMessage<T>(RemoteOpsMessageReceivedArgs message, T subscriptionArgs)
            where T : IRemoteOpsSubscriptionArgs
        {
            try
            {
                // Only TCU subscriptions are handled; other subscription argument types are
                // ignored without logging.
                if (subscriptionArgs is TcuSubscriptionArgs args)
                {
                    var vehicleVin = args.ParseVehicleVinFromMessage(message);
                    System.Console.WriteLine(
                        $"[MQTT] Processing message of TCU Operation '{args.SubscriptionOperation}' for Vehicle '{vehicleVin}'.");
                    // Without a VIN parsed from the message there is no vehicle to update, so
                    // nothing happens.
                    if (!string.IsNullOrEmpty(vehicleVin))
                    {
                        var foundResponse = message.ResponseDto;
                        if (foundResponse is TelemetryUpdateContract telemetryUpdateResponse)
                        {
                            // If VINs repeat in the garage, FirstOrDefault picks the first
                            // matching vehicle.
                            var vehicle = garageService.SkuGarageMembers.OfType<Vehicle>()
                                .FirstOrDefault(a => a.Vin == vehicleVin);
                            if (vehicle?.ConnectedVehicleData == null)
                            {
                                System.Console.WriteLine($"[MQTT] Vehicle '{vehicleVin}' could either not be found in the garage, or has no connected vehicle data support - no message update can occur.");
                                return;
                            }
                            // The contract is wrapped so both entry points share the same parsing
                            // path.
                            var telemetry = new TelemetryUpdate(telemetryUpdateResponse);
                            var vehicleDataHasChanged = ParseIncomingTelemetryUpdate(vehicle, new List<TelemetryUpdate> { telemetry });
                            // The vehicle is persisted only on a change, so updates that matched
                            // nothing cause no write.
                            if (vehicleDataHasChanged)
                            {
                                await vehicleRepository.Upsert(vehicle);
                            }
                            System.Console.WriteLine($"[MQTT] Vehicle command event '{telemetryUpdateResponse.GaugeName}' message data has processed. Has vehicle data changed='{vehicleDataHasChanged}'");
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                this.Log().Error(ex, "Failed to process incoming MQTT message.");
            }
        }

        public async Task ProcessCommandUpdate(IEnumerable<ITcuCommandUpdate> commandUpdates)
        {
            // Updates are processed one at a time in sequence order, each awaiting its save before
            // the next starts.
            foreach (var commandUpdate in commandUpdates)
            {
                await ProcessCommandUpdate(commandUpdate);
            }
        }

        public async Task ProcessCommandUpdate(ITcuCommandUpdate commandUpdate)
        {
            // A null update also takes this branch, because its null operation never equals
            // Telemetry.
            if (commandUpdate?.TcuOperation != TcuSubscriptionArgs.TcuSubscriptionOperations.Telemetry)
            {
                System.Console.WriteLine($"[MQTT] This VehicleTelemetryHandler is not designed to process the incoming data, defined as '{commandUpdate?.TcuOperation}'");
                return;
            }

            try
            {
                var vehicleVin = commandUpdate.Vin;
                System.Console.WriteLine($"[MQTT] Processing command update to TCU Operation '{commandUpdate.CommandCode}' code for Vehicle '{vehicleVin}'. ({this})");
                var vehicle = garageService.SkuGarageMembers.OfType<Vehicle>()
                    .FirstOrDefault(a => a.Vin == vehicleVin);
                if (vehicle?.ConnectedVehicleData == null)
                {
                    System.Console.WriteLine($"[MQTT] Vehicle '{vehicleVin}' could either not be found in the garage, or has no connected vehicle data support - no command update can occur.");
                    return;
                }
                var vehicleDataHasChanged = false;
                // An update whose operation is Telemetry but which is not a TelemetryUpdate
                // instance leaves the flag false and causes no save.
                if (commandUpdate is TelemetryUpdate telemetryUpdate)
                {
                    vehicleDataHasChanged = ParseIncomingTelemetryUpdate(vehicle, new List<TelemetryUpdate> { telemetryUpdate });
                }
                if (vehicleDataHasChanged)
                {
                    await vehicleRepository.Upsert(vehicle);
                }
                System.Console.WriteLine($"[MQTT] Vehicle command code '{commandUpdate.CommandCode}' update data has processed. Has vehicle data changed='{vehicleDataHasChanged}'");
            }
            catch (System.Exception ex)
            {
                this.Log().Error(ex, "Failed to process incoming MQTT message.");
            }
        }

        /// <summary>
        /// Applies each update to the vehicle's telemetry through the health gauge with its logical event id; true when
        /// the telemetry took at least one value.
        /// </summary>
        protected bool ParseIncomingTelemetryUpdate(Vehicle vehicle, IEnumerable<TelemetryUpdate> telemetryUpdates)
        {
            // Read once; a null telemetry object makes every update a no-op, and the method
            // returns false.
            var telemetry = vehicle.ConnectedVehicleData.Telemetry;
            var changed = false;
            foreach (var update in telemetryUpdates)
            {
                var healthValue = vehicle.ConnectedVehicleData.ModelHealthSet?.EquipmentHealthValues?.FirstOrDefault(a => a.LogicalEventId == update.LogicalEventId);
                // The && chain calls UpdateTelemetryValue only when both a health value and
                // telemetry exist, and |= keeps the flag true once set. For example, update A with
                // no matching id gives false, then update B that changes a value gives true, so
                // the result is true.
                changed |= healthValue != null && telemetry != null && telemetry.UpdateTelemetryValue(healthValue, update.GaugeValue, update.Timestamp);
            }
            if (changed)
            {
                // The combined telemetry is applied back once after all updates, not once per
                // update.
                vehicle.ConnectedVehicleData.ApplyConnectedTelemetryValues(telemetry);
            }
            return changed;
        }
    }
}
