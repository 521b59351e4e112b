/*
 * Turns incoming vehicle alert notifications into telemetry updates on vehicles held in the
 * garage. Alerts arrive either as an MQTT message carrying an AlertNotificationContract or as TCU
 * command updates that are AlertNotification instances. Both paths find the vehicle by VIN among
 * the garage members and wrap the alert in a one-item list for ParseIncomingAlertNotification.
 * That method applies the MIL status alerts to the matching telemetry gauge and hands the changed
 * alerts to the active alert state service. The vehicle is upserted to the repository only when
 * that method reports a change, and errors are logged rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.Telemetry;
using DalleVik.Portable.Storage;
using DalleVik.RemoteOperations.Contracts;
using DalleVik.RemoteOperations.Models;
using DalleVik.RemoteOperations.Models.TcuPlatform;
using DalleVik.RemoteOperations.Services.Platforms;
using Splat;

namespace DalleVik.Portable.Services.RemoteOperations
{
    public class AlertNotificationHandler : IRemoteOpsMessageHandler, IEnableLogger
    {
        /// <summary>
        /// Source of the in-memory vehicles; both processing paths search its SkuGarageMembers by
        /// VIN.
        /// </summary>
        private readonly IGarageService garageService;

        /// <summary>
        /// Receives only the notifications that actually changed telemetry, keyed by the vehicle
        /// VIN.
        /// </summary>
        private readonly IActiveAlertStateService activeAlertStateService;

        /// <summary>
        /// Used only to upsert a vehicle after its telemetry has changed.
        /// </summary>
        private readonly IRepository<Vehicle> vehicleRepository;

        private bool showDebugInfo = true;

        public AlertNotificationHandler(IGarageService garageService, IActiveAlertStateService activeAlertStateService, IRepository<Vehicle> vehicleRepository)
        {
            this.garageService = garageService;
            this.activeAlertStateService = activeAlertStateService;
            this.vehicleRepository = vehicleRepository;
        }

        /// <summary>
        /// Routing key for this handler, taken from the Alerts TCU operation so it
        /// matches that subscription.
        /// </summary>
        public string OperationKey => TcuSubscriptionArgs.TcuSubscriptionOperations.Alerts.ToString();

        /// <summary>
        /// Acts only when the arguments are TcuSubscriptionArgs, a non-empty VIN can be parsed from
        /// the message, and the response DTO is an AlertNotificationContract; in any other case it
        /// returns without doing anything. Any exception is logged inside this method and is not
        /// passed to the caller.
        /// </summary>
        public async Task ProcessMessage<T>(RemoteOpsMessageReceivedArgs message, T subscriptionArgs)
            where T : IRemoteOpsSubscriptionArgs
        {
            try
            {
                if (subscriptionArgs is TcuSubscriptionArgs tcuArgs)
                {
                    var vehicleVin = tcuArgs.ParseVehicleVinFromMessage(message);

                    Console.WriteLine($"[MQTT] Processing message of TCU Operation '{tcuArgs.SubscriptionOperation}' for Vehicle '{vehicleVin}'.");

                    if (!string.IsNullOrEmpty(vehicleVin))
                    {
                        var responseDto = message.ResponseDto;
                        if (responseDto is AlertNotificationContract mqttMessage)
                        {
                            // Only Vehicle members are searched, and the first one whose VIN
                            // matches is used.
                            var vehicle = garageService.SkuGarageMembers.OfType<Vehicle>()
                                                       .FirstOrDefault(a => a.Vin == vehicleVin);
                            // A vehicle without connected data has no telemetry or health set to
                            // update, so processing stops here.
                            if (vehicle == null || vehicle.ConnectedVehicleData == null)
                            {
                                Console.WriteLine($"[MQTT] Vehicle '{vehicleVin}' could either not be found in the garage, or has no connected vehicle data support - no message update can occur.");
                                return;
                            }

                            var alertNotification = new AlertNotification(mqttMessage);
                            var vehicleDataHasChanged = ParseIncomingAlertNotification(vehicle, new List<AlertNotification> { alertNotification });

                            // Persist the amended vehicle data.
                            if (vehicleDataHasChanged)
                            {
                                // Saved only on change.
                                await this.vehicleRepository.Upsert(vehicle);
                            }

                            Console.WriteLine($"[MQTT] Vehicle alert notification '{mqttMessage.NotificationType}' message data has processed. Has vehicle data changed='{vehicleDataHasChanged}'");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to process incoming MQTT message.");
            }
        }

        /// <summary>
        /// Awaits each update in turn, so saves happen in the order the updates arrive. Most
        /// failures are caught inside the single-update overload, so one bad update does not stop
        /// the rest.
        /// </summary>
        public async Task ProcessCommandUpdate(IEnumerable<ITcuCommandUpdate> commandUpdates)
        {
            foreach (var update in commandUpdates)
            {
                await ProcessCommandUpdate(update);
            }
        }

        public async Task ProcessCommandUpdate(ITcuCommandUpdate commandUpdate)
        {
            // Null is checked before TcuOperation is read, which is why the log line uses the
            // null-conditional operator.
            if (commandUpdate == null || commandUpdate.TcuOperation != TcuSubscriptionArgs.TcuSubscriptionOperations.Alerts)
            {
                Console.WriteLine($"[MQTT] This AlertNotificationHandler is not designed to process the incoming data, defined as '{commandUpdate?.TcuOperation}'");
                return;
            }

            try
            {
                var vehicleVin = commandUpdate.Vin;

                Console.WriteLine($"[MQTT] Processing command update to TCU Operation '{commandUpdate.CommandCode}' code for Vehicle '{vehicleVin}'. ({this})");

                {
                    var vehicle = garageService.SkuGarageMembers.OfType<Vehicle>()
                                               .FirstOrDefault(a => a.Vin == vehicleVin);
                    if (vehicle == null || vehicle.ConnectedVehicleData == null)
                    {
                        Console.WriteLine($"[MQTT] Vehicle '{vehicleVin}' could either not be found in the garage, or has no connected vehicle data support - no command update can occur.");
                        return;
                    }

                    var vehicleDataHasChanged = false;
                    // An Alerts update that is not an AlertNotification leaves the flag false, so
                    // nothing is applied or saved for it.
                    if (commandUpdate is AlertNotification alertNotification)
                    {
                        vehicleDataHasChanged = ParseIncomingAlertNotification(vehicle, new List<AlertNotification> { alertNotification });
                    }

                    // Persist the amended vehicle data.
                    if (vehicleDataHasChanged)
                    {
                        await this.vehicleRepository.Upsert(vehicle);
                    }

                    Console.WriteLine($"[MQTT] Vehicle command code '{commandUpdate.CommandCode}' update data has processed. Has vehicle data changed='{vehicleDataHasChanged}'");
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to process incoming MQTT message.");
            }
        }

        /// <summary>
        /// Returns true only when at least one notification changed a telemetry value; null or
        /// empty input returns false straight away. Each notification is handled in its own try
        /// block, so a failing notification is logged and the others are still processed. When any
        /// notification makes a change, all the changed ones are passed together to the active
        /// alert state service before the method returns.
        /// </summary>
        protected bool ParseIncomingAlertNotification(Vehicle vehicle, IEnumerable<AlertNotification> alertNotifications)
        {
            var vehicleHasChanged = false;

            if (vehicle == null || alertNotifications == null || !alertNotifications.Any())
            {
                return vehicleHasChanged;
            }

            var alertNotificationsUpdates = new List<AlertNotification>();
            var alertNotificationsDelete = new List<AlertNotification>();

            foreach (var alertNotification in alertNotifications)
            {
                // Deleted notifications are set aside and never reach the telemetry update.
                if (alertNotification.Status == AlertNotificationStatuses.Deleted)
                {
                    alertNotificationsDelete.Add(alertNotification);

                    Console.WriteLine($"Alert notification '{alertNotification.NotificationType}' has been deleted.");
                }
                else
                {
                    try
                    {
                        var changes = false;
                        // Only the three MIL status types update telemetry; other types are logged
                        // and produce no change.
                        switch (alertNotification.NotificationType)
                        {
                            case AlertNotificationTypes.MILStatusRed:
                            case AlertNotificationTypes.MILStatusYellow:
                            case AlertNotificationTypes.MILStatusYellowFlashing:
                                {
                                    changes = ApplyIncomingTelemetryAlertValue(vehicle, alertNotification);
                                    break;
                                }

                            default:
                                {
                                    Console.WriteLine($"Alert notification '{alertNotification.NotificationType}' is not yet supported by the AlertNotificationHandler.");
                                    break;
                                }
                        }

                        if (changes)
                        {
                            alertNotificationsUpdates.Add(alertNotification);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logged per notification so that the loop carries on with the remaining
                        // ones.
                        this.Log().Error(ex, $"Failed to parse incoming alert notification '{alertNotification?.NotificationType}'.");
                    }
                }
            }

            // If there are alert notifications to be added or updated, then process these into the vehicle object.
            if (alertNotificationsUpdates.Any())
            {
                // Indicate the vehicle telemetry has mutated and requires a subsequent save.
                vehicleHasChanged = true;

                // Apply the new incoming alert notifications 
                this.activeAlertStateService.ApplyIncomingAlertNotifications(vehicle.Vin, alertNotificationsUpdates);
            }

            // At this point a true result also means the active alert state service has already
            // received the updates, so callers only need to persist the vehicle.
            return vehicleHasChanged;
        }

        /// <summary>
        /// Reads the logicalEventId and threshold additional properties and writes the threshold
        /// into the gauge whose LogicalEventId matches. Returns false when there is no matching
        /// gauge, no telemetry, or the telemetry reports no update, and also when parsing throws.
        /// </summary>
        private bool ApplyIncomingTelemetryAlertValue(Vehicle vehicle, AlertNotification alertNotification)
        {
            var updateApplied = false;

            if (vehicle == null || alertNotification == null)
            {
                return updateApplied;
            }

            var telemetry = vehicle.ConnectedVehicleData?.Telemetry;

            // Declared before the try block so the catch block can name the gauge; it stays empty
            // if the failure happened while reading it.
            var logicalEventId = string.Empty;

            try
            {
                logicalEventId = alertNotification.GetAdditionalProperty("logicalEventId");

                // The invariant culture makes a threshold such as "12.5" parse as 12.5 whatever
                // the device locale is; a missing or non-numeric value throws and is handled by
                // the catch below.
                var eventValueParsed = double.Parse(alertNotification.GetAdditionalProperty("threshold"), CultureInfo.InvariantCulture);

                // Get the matching gauge from the model healthset.
                var equipmentHealthValue = vehicle.ConnectedVehicleData?.ModelHealthSet?.EquipmentHealthValues?.FirstOrDefault(a => a.LogicalEventId == logicalEventId);

                // Both the matching gauge and the telemetry object are needed; without either, no
                // update is attempted.
                if (equipmentHealthValue != null && telemetry != null)
                {
                    {
                        // The alert's EventDate is passed along with the value, and the return
                        // value decides whether a change is reported.
                        updateApplied = telemetry.UpdateTelemetryValue(equipmentHealthValue, eventValueParsed, alertNotification.EventDate);

                        if (updateApplied)
                        {
                            // Called only after a successful update, so that the connected data
                            // picks up the changed telemetry values.
                            vehicle.ConnectedVehicleData.ApplyConnectedTelemetryValues(telemetry);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, $"Failed to parse incoming telemetry update for gauge '{logicalEventId}'.");
            }

            // False whenever an exception was caught, even if it was thrown after the telemetry
            // update succeeded.
            return updateApplied;
        }
    }
}
