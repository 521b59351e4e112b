/*
 * Keeps a vehicle's cached connected-vehicle state in step with remote-operation results that
 * arrive by three routes: raw MQTT subscription messages, typed TCU command updates, and
 * connected-vehicle summary data. Each route finds the target Vehicle, either by VIN among the
 * garage members or as passed in. It then hands the relevant update to one of the Parse...Response
 * methods, which write into the ITcuConnectedData and return whether any field differed. The
 * vehicle is upserted through the repository only when at least one parse reported a change, so
 * unchanged data causes no write. Most entry points and every parser wrap their work in try/catch
 * and log failures instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSummary;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using DalleVik.RemoteOperations.Contracts;
using DalleVik.RemoteOperations.Models;
using DalleVik.RemoteOperations.Models.TcuPlatform;
using DalleVik.RemoteOperations.Services.Platforms;
using Splat;

namespace DalleVik.Portable.Services.RemoteOperations
{
    /// <summary>
    /// Serves both as the remote-ops message handler for the RemoteCommandUpdates operation and as
    /// a summary-data handler, so the same parsers are shared by the live-message and summary
    /// paths.
    /// </summary>
    public class VehicleCommandUpdateHandler
        : IRemoteOpsMessageHandler
        , IConnectedVehicleSummaryDataHandler
        , IEnableLogger
    {
        /// <summary>
        /// Source of the vehicles that incoming VINs are matched against; only members that are
        /// Vehicle instances are considered.
        /// </summary>
        private readonly IGarageService garageService;
        /// <summary>
        /// Persists a vehicle after a parse reports a change; never called when nothing differed.
        /// </summary>
        private readonly IRepository<Vehicle> vehicleRepository;
        /// <summary>
        /// Used only by the ignition-security parser to show a status dialog when a command ends in
        /// a failure-type state.
        /// </summary>
        private readonly IActiveAlertStateService activeAlertStateService;
        private bool showDebugInfo = true;

        public VehicleCommandUpdateHandler(
            IGarageService garageService,
            IRepository<Vehicle> vehicleRepository,
            IActiveAlertStateService activeAlertStateService)
        {
            this.garageService = garageService;
            this.vehicleRepository = vehicleRepository;
            this.activeAlertStateService = activeAlertStateService;
        }

        #region IRemoteOpsMessageHandler Members

        /// <summary>
        /// Ties this handler to RemoteCommandUpdates subscription messages.
        /// </summary>
        public string OperationKey => TcuSubscriptionArgs.TcuSubscriptionOperations.RemoteCommandUpdates.ToString();

        /// <summary>
        /// Silently ignores any message whose subscription args are not TcuSubscriptionArgs, whose
        /// VIN cannot be parsed to a non-empty string, or whose response DTO is not a
        /// VehicleCommandUpdateContract. Only RemoteWake codes change data; any other code is
        /// logged and the method ends with no write.
        /// </summary>
        public async Task ProcessMessage<T>(RemoteOpsMessageReceivedArgs message, T subscriptionArgs)
            where T : IRemoteOpsSubscriptionArgs
        {
            try
            {
                if (subscriptionArgs is TcuSubscriptionArgs tcuSubscriptionArgs)
                {
                    var vehicleVin = tcuSubscriptionArgs.ParseVehicleVinFromMessage(message);
                    Console.WriteLine($"[MQTT] Processing message of TCU Operation '{tcuSubscriptionArgs.SubscriptionOperation}' for Vehicle '{vehicleVin}'.");

                    if (!string.IsNullOrEmpty(vehicleVin))
                    {
                        var responseDto = message.ResponseDto;
                        if (responseDto is VehicleCommandUpdateContract commandUpdateResponse)
                        {
                            // The first garage Vehicle with a matching VIN wins; if several share
                            // the VIN, the later ones are never updated.
                            var vehicleData = garageService
                                .GarageMembers
                                .OfType<Vehicle>()
                                .FirstOrDefault(a => a.Vin == vehicleVin);

                            if (vehicleData == null || vehicleData.ConnectedVehicleData == null)
                            {
                                Console.WriteLine($"[MQTT] Vehicle '{vehicleVin}' could either not be found in the garage, or has no connected vehicle data support - no message update can occur.");
                                return;
                            }
                            var connectedVehicleData = vehicleData.ConnectedVehicleData;
                            var vehicleDataHasChanged = false;

                            // The contract carries the code as a raw value, so it is cast to
                            // VehicleCommandCodes before comparing.
                            if ((VehicleCommandCodes)commandUpdateResponse.Code == VehicleCommandCodes.RemoteWake)
                            {
                                // The wake details are taken from the first RemoteWakeUpdate in
                                // the message's additional properties; if there is none, null is
                                // passed and the parser returns false, so nothing is saved.
                                vehicleDataHasChanged = 
                                    ParseRemoteWakeResponse(
                                        connectedVehicleData,
                                        message
                                            .AdditionalProperties
                                            .OfType<RemoteWakeUpdate>()
                                            .FirstOrDefault());
                            }
                            else
                            {
                                Console.WriteLine($"[MQTT] WARNING: {this}.{nameof(ProcessMessage)}(): {nameof(VehicleCommandUpdateContract)}.{nameof(commandUpdateResponse.Code)} value of '{commandUpdateResponse.Code}' is not yet supported! (Vin='{vehicleVin}')");
                            }

                            // The upsert is skipped when the parse found every field already
                            // equal, so a repeated message causes no second write.
                            if (vehicleDataHasChanged)
                            {
                                await vehicleRepository.Upsert(vehicleData, true, false, true);
                            }

                            Console.WriteLine($"[MQTT] Vehicle command code '{ commandUpdateResponse.Code.ToString()}' message data has processed. Has vehicle data changed='{vehicleDataHasChanged}'");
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
        /// Updates are awaited one after another in the given order, so two updates for the same
        /// vehicle are applied in sequence rather than racing. Each single-update call catches its
        /// own processing errors, so one failing update does not stop the rest.
        /// </summary>
        public async Task ProcessCommandUpdate(IEnumerable<ITcuCommandUpdate> commandUpdates)
        {
            foreach (var commandUpdate in commandUpdates)
            {
                await ProcessCommandUpdate(commandUpdate);
            }
        }

        public async Task ProcessCommandUpdate(ITcuCommandUpdate commandUpdate)
        {
            // A null update yields a null operation through the null-conditional, which never
            // equals RemoteCommandUpdates, so null input takes this early return as well.
            if (commandUpdate?.TcuOperation != TcuSubscriptionArgs.TcuSubscriptionOperations.RemoteCommandUpdates)
            {
                Console.WriteLine($"[MQTT] This {nameof(VehicleCommandUpdateHandler)} is not designed to process the incoming data, defined as '{commandUpdate?.TcuOperation}'");
                return;
            }

            try
            {
                var vehicleVin = commandUpdate.Vin;
                Console.WriteLine($"[MQTT] Processing command update to TCU Operation '{commandUpdate.CommandCode}' code for Vehicle '{vehicleVin}'. ({this})");

                var vehicleData = garageService
                    .GarageMembers
                    .OfType<Vehicle>()
                    .FirstOrDefault(a => a.Vin == vehicleVin);

                if (vehicleData == null || vehicleData.ConnectedVehicleData == null)
                {
                    Console.WriteLine($"[MQTT] Vehicle '{vehicleVin}' could either not be found in the garage, or has no connected vehicle data support - no command update can occur.");
                    return;
                }
                var connectedVehicleData = vehicleData.ConnectedVehicleData;
                var vehicleDataHasChanged = false;

                // A RemoteWake code whose object is not a RemoteWakeUpdate leaves the flag false,
                // so no parse or save happens for it.
                if (commandUpdate.CommandCode == VehicleCommandCodes.RemoteWake)
                {
                    if (commandUpdate is RemoteWakeUpdate remoteWakeUpdate)
                    {
                        vehicleDataHasChanged = ParseRemoteWakeResponse(connectedVehicleData, remoteWakeUpdate);
                    }
                }
                else
                {
                    Console.WriteLine($"[MQTT] Processing of command update to TCU Operation '{commandUpdate.CommandCode} code is not yet supported!");
                }

                if (vehicleDataHasChanged)
                {
                    await vehicleRepository.Upsert(vehicleData, true, false, true);
                }

                Console.WriteLine($"[MQTT] Vehicle command code '{commandUpdate.CommandCode}' update data has processed. Has vehicle data changed='{vehicleDataHasChanged}'");
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to process incoming MQTT message.");
            }
        }

        #endregion

        #region IConnectedVehicleSummaryDataHandler Members

        /// <summary>
        /// Fixed ordering value reported to whatever sequences the summary-data handlers; this
        /// class does not use it itself.
        /// </summary>
        public int ConnectedVehicleSummaryDataOrderOfOperations => 10;

        /// <summary>
        /// Only requests that list at least one remote-operations code are considered; a null or
        /// empty code list skips the request. Each remaining request is matched to the summary with
        /// the same VIN, and requests without a matching summary are logged and skipped, while the
        /// loop continues with the next request.
        /// </summary>
        public async Task ApplyConnectedVehicleSummaryData(
            IEnumerable<ConnectedVehicleSummaryRequest> connectedVehicleSummaryRequests,
            IEnumerable<ConnectedVehicleSummary>        vehicleSummaries)
        {
            try
            {
                foreach (var motorcycle in connectedVehicleSummaryRequests.Where(a => a.GetRemoteOperationsCodes?.Any() == true))
                {
                    var vehicle = motorcycle.Vehicle;
                    var vehicleSummary = vehicleSummaries?.FirstOrDefault(a => a.Vin == vehicle.Vin);

                    if (vehicle == null || vehicleSummary == null)
                    {
                        Console.WriteLine($"[RemoteOps] Incoming request to apply connected vehicle summary data has missing data - cannot update. ({this})");
                        continue;
                    }

                    await ApplyConnectedVehicleSummaryData(vehicle, vehicleSummary);
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to apply connected vehicle summary data for remote operations.");
            }
        }

        /// <summary>
        /// Returns without saving when the vehicle, the summary, or its connected data is missing,
        /// or when the summary lists no remote operations. Otherwise each listed operation is
        /// routed by code to its parser, and a single upsert follows if any of them changed data.
        /// </summary>
        public async Task ApplyConnectedVehicleSummaryData(
            Vehicle                   vehicle,
            ConnectedVehicleSummary   vehicleSummary)
        {
            try
            {
                var connectedVehicleData = vehicle?.ConnectedVehicleData;

                if (vehicle == null
                    || vehicleSummary == null
                    || connectedVehicleData == null
                    || vehicleSummary.RemoteOperations?.Any() != true)
                {
                    return;
                }

                var vehicleDataHasChanged = false;

                foreach (var vehicleRoState in vehicleSummary.RemoteOperations)
                {
                    // The raw code on each state entry is cast to VehicleCommandCodes so the
                    // switch can route it; values outside the four handled cases reach the default
                    // branch and are only logged.
                    var rCode = (VehicleCommandCodes)vehicleRoState.Code;

                    var valueHasChanged = false;
                    switch (rCode)
                    {
                        case VehicleCommandCodes.RemoteWake:
                            // Each case wraps the same summary entry in the update type its parser
                            // expects, so one summary can drive several different parsers in a
                            // single pass.
                            valueHasChanged = ParseRemoteWakeResponse(connectedVehicleData, new RemoteWakeUpdate(vehicleRoState));
                            break;

                        case VehicleCommandCodes.LocationSecurity:
                            valueHasChanged = ParseLocationSecurityResponse(connectedVehicleData, new LocationSecurityUpdate(vehicleRoState));
                            break;

                        case VehicleCommandCodes.BumpAlert:
                            valueHasChanged = ParseBumpAlertResponse(connectedVehicleData, new BumpAlertUpdate(vehicleRoState));
                            break;

                        case VehicleCommandCodes.IgnitionSecurity:
                            valueHasChanged = ParseIgnitionSecurityResponse(connectedVehicleData, new IgnitionSecurityUpdate(vehicleRoState));
                            break;

                        default:
                            Console.WriteLine($"[RemoteOps] Command code '{rCode}' is not supported by the '{this}.{nameof(ApplyConnectedVehicleSummaryData)}()' method.");
                            break;
                    }

                    // Once any operation has reported a change the flag stays true; later
                    // unchanged operations cannot clear it. Example: RemoteWake changed, then
                    // BumpAlert unchanged, gives true and one upsert.
                    if (vehicleDataHasChanged == false)
                    {
                        vehicleDataHasChanged = valueHasChanged;
                    }
                }

                if (vehicleDataHasChanged)
                {
                    await vehicleRepository.Upsert(vehicle, true, false, true);
                }

                Console.WriteLine($"[MQTT] VehicleSummary RemoteOperations update data has processed '{vehicleSummary.RemoteOperations.Count()}' command codes. Has vehicle data changed='{vehicleDataHasChanged}'");
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to apply connected vehicle summary data for remote operations.");
            }
        }

        #endregion

        #region Parse RemoteOps Members

        /// <summary>
        /// Copies the wake state and its modifier from the update onto the connected data. Each
        /// field is compared on its own, so a change in either one alone is enough to return true.
        /// Null on either argument returns false with no change.
        /// </summary>
        protected bool ParseRemoteWakeResponse(ITcuConnectedData vehicleData, RemoteWakeUpdate remoteWakeUpdate)
        {
            var vehicleDataHasChanged = false;

            try
            {
                if (vehicleData == null || remoteWakeUpdate == null)
                {
                    return vehicleDataHasChanged;
                }

                #region Handle TcuRemoteWakeState changes

                if (vehicleData.TcuRemoteWakeState != remoteWakeUpdate.State)
                {
                    vehicleData.TcuRemoteWakeState = remoteWakeUpdate.State;
                    vehicleDataHasChanged = true;
                }
                if (vehicleData.TcuRemoteWakeStateModifier != remoteWakeUpdate.StateModifier)
                {
                    vehicleData.TcuRemoteWakeStateModifier = remoteWakeUpdate.StateModifier;
                    vehicleDataHasChanged = true;
                }

                #endregion
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to parse RemoteWake response message.");
            }
            return vehicleDataHasChanged;
        }

        /// <summary>
        /// Reads the "enable" property to decide On or Off, then writes Pending into Status and the
        /// On/Off value into LocationAlertState. A missing or unparsable "enable" leaves the toggle
        /// false, giving Off.
        /// </summary>
        protected bool ParseLocationSecurityResponse(ITcuConnectedData vehicleData, LocationSecurityUpdate locationSecurityUpdate)
        {
            var vehicleDataHasChanged = false;

            try
            {
                if (vehicleData == null || locationSecurityUpdate == null)
                {
                    return vehicleDataHasChanged;
                }

                #region Handle VehicleSecuritySettings changes

                var alertToggle = false;
                if (locationSecurityUpdate.AdditionalProperties.TryGetValue("enable", out var enableValue))
                {
                    // bool.TryParse sets the output to false when the text is not a valid boolean,
                    // so a value such as "yes" also ends up as Off.
                    bool.TryParse(enableValue, out alertToggle);
                }

                var locationAlertState = VehicleSecurityStatusValue.Pending;
                var status = alertToggle
                    ? VehicleSecurityStateValue.On
                    : VehicleSecurityStateValue.Off;

                // With no settings record yet, one is created with the VIN and both values, and
                // that always counts as a change.
                if (vehicleData.SecuritySettings == null)
                {
                    vehicleData.SecuritySettings = new VehicleSecuritySettings
                    {
                        Vin = locationSecurityUpdate.Vin,
                        Status = locationAlertState.ToString(),
                        LocationAlertState = status.ToString()
                    };
                    vehicleDataHasChanged = true;
                }
                else
                {
                    // Both stored strings are compared to the computed enum values without regard
                    // to case, so a stored "pending" matches Pending and causes no write.
                    if (!vehicleData.SecuritySettings.Status.IsEqualTo(locationAlertState, StringComparison.InvariantCultureIgnoreCase))
                    {
                        vehicleData.SecuritySettings.Status = locationAlertState.ToString();
                        vehicleDataHasChanged = true;
                    }
                    if (!vehicleData.SecuritySettings.LocationAlertState.IsEqualTo(status, StringComparison.InvariantCultureIgnoreCase))
                    {
                        vehicleData.SecuritySettings.LocationAlertState = status.ToString();
                        vehicleDataHasChanged = true;
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to parse LocationSecurity response message.");
            }
            return vehicleDataHasChanged;
        }

        /// <summary>
        /// Applies the "enable" flag to BumpAlert; a missing or unparsable value counts as false.
        /// When there are no settings yet, a new record holding only the VIN and BumpAlert is
        /// created.
        /// </summary>
        protected bool ParseBumpAlertResponse(ITcuConnectedData vehicleData, BumpAlertUpdate bumpAlertUpdate)
        {
            var vehicleDataHasChanged = false;

            try
            {
                if (vehicleData == null || bumpAlertUpdate == null)
                {
                    return vehicleDataHasChanged;
                }

                #region Handle VehicleSecuritySettings changes

                var alertToggle = false;
                if (bumpAlertUpdate.AdditionalProperties.TryGetValue("enable", out var value))
                {
                    bool.TryParse(value, out alertToggle);
                }

                if (vehicleData.SecuritySettings == null)
                {
                    vehicleData.SecuritySettings = new VehicleSecuritySettings
                    {
                        Vin = bumpAlertUpdate.Vin,
                        BumpAlert = alertToggle,
                    };
                    vehicleDataHasChanged = true;
                }
                else if (vehicleData.SecuritySettings.BumpAlert != alertToggle)
                {
                    vehicleData.SecuritySettings.BumpAlert = alertToggle;

                    // Turning bump alerts off also sets LocationAlertState to Off and Status to
                    // Success. Turning them on leaves those two fields untouched.
                    if (alertToggle == false)
                    {
                        vehicleData.SecuritySettings.LocationAlertState = VehicleSecurityStateValue.Off.ToString();
                        vehicleData.SecuritySettings.Status = VehicleSecurityStatusValue.Success.ToString();
                    }

                    vehicleDataHasChanged = true;
                }

                #endregion
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to parse BumpAlert response message.");
            }
            return vehicleDataHasChanged;
        }

        /// <summary>
        /// Maps the command state and the "enable" flag to an IgnitionSecurityStatus and stores it,
        /// creating the status record when there is none. The "enable" flag gives the requested
        /// direction; the state decides whether that direction is pending, reached, or not reached.
        /// </summary>
        protected bool ParseIgnitionSecurityResponse(ITcuConnectedData vehicleData, IgnitionSecurityUpdate ignitionSecurityUpdate)
        {
            var vehicleDataHasChanged = false;

            try
            {
                if (vehicleData == null || ignitionSecurityUpdate == null)
                {
                    return vehicleDataHasChanged;
                }

                #region Handle IgnitionSecurityStatus changes

                var ignitionEngaged = false;
                if (ignitionSecurityUpdate.AdditionalProperties.TryGetValue("enable", out var enableValue))
                {
                    bool.TryParse(enableValue, out ignitionEngaged);
                }

                // Unknown skips the switch entirely.
                var status = IgnitionSecurityStatus.NotAvailable;
                if (ignitionSecurityUpdate.State != VehicleCommandStatuses.Unknown)
                {
                    switch (ignitionSecurityUpdate.State)
                    {
                        // Pending gives the same pending status as the in-flight states below.
                        case VehicleCommandStatuses.Pending:
                            status = ignitionEngaged
                                ? IgnitionSecurityStatus.PendingOn
                                : IgnitionSecurityStatus.PendingOff;
                            break;
                        case VehicleCommandStatuses.PendingKeyOn:
                        case VehicleCommandStatuses.SentToVehicle:
                        case VehicleCommandStatuses.Processing:
                        case VehicleCommandStatuses.ProcessedOnDevice:
                            status = ignitionEngaged
                                ? IgnitionSecurityStatus.PendingOn
                                : IgnitionSecurityStatus.PendingOff;
                            break;
                        // Success means the requested direction took effect. Example: enable=true
                        // with Success gives On, and enable=false gives Off.
                        case VehicleCommandStatuses.Success:
                            status = ignitionEngaged
                                ? IgnitionSecurityStatus.On
                                : IgnitionSecurityStatus.Off;
                            break;
                        case VehicleCommandStatuses.Failed:
                        case VehicleCommandStatuses.NotSupported:
                        case VehicleCommandStatuses.NotPermitted:
                        case VehicleCommandStatuses.Timeout:
                        case VehicleCommandStatuses.ExecutionTimeout:
                        case VehicleCommandStatuses.Cancelled:
                            // For failure-type states the dialog receives the requested direction,
                            // while the stored status is the opposite. Example: enable=true with
                            // Failed gives a dialog value of "On" and a stored status of Off.
                            var stateModifierValue = ignitionEngaged
                                ? IgnitionSecurityStatus.On.ToString()
                                : IgnitionSecurityStatus.Off.ToString();

                            status = ignitionEngaged
                                ? IgnitionSecurityStatus.Off
                                : IgnitionSecurityStatus.On;

                            activeAlertStateService
                                .ShowRemoteOperationsStatusDialog(
                                    VehicleCommandCodes.IgnitionSecurity,
                                    ignitionSecurityUpdate.State,
                                    stateModifierValue)
                                .Forget(); // <-- We want to show the RemoteOps status dialog to the user, and then continue.

                            break;
                        default:
                            Console.WriteLine($"[RemoteOps] The IgnitionSecurityState of '{ignitionSecurityUpdate.State}' is not supported by VehicleCommandUpdateHandler.");
                            break;
                    }
                }

                // NotAvailable comes from an Unknown state or an unsupported state. It only fills an
                // empty record and never overwrites a known status.
                if (status != IgnitionSecurityStatus.NotAvailable
                    || vehicleData.IgnitionSecurityStatus == null)
                {
                    // Example: a stored status of On and an incoming NotAvailable skips this block
                    // entirely; with no record at all, a record holding NotAvailable is created.
                    if (vehicleData.IgnitionSecurityStatus == null)
                    {
                        vehicleData.IgnitionSecurityStatus = new VehicleIgnitionSecurityStatus(ignitionSecurityUpdate.Vin, status, null, null);
                        vehicleDataHasChanged = true;
                    }
                    else if (vehicleData.IgnitionSecurityStatus.Status != status)
                    {
                        vehicleData.IgnitionSecurityStatus.Status = status;
                        vehicleDataHasChanged = true;
                    }
                }

                // At this point the status record exists, because a null record is always created
                // in the block above. A blank VIN on an existing record is filled from the update
                // and counts as a change.
                if (string.IsNullOrEmpty(vehicleData.IgnitionSecurityStatus.VIN))
                {
                    vehicleData.IgnitionSecurityStatus.VIN = ignitionSecurityUpdate.Vin;
                    vehicleDataHasChanged = true;
                }

                #endregion
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to parse IgnitionSecurity response message.");
            }
            // The flag is whatever was set before any exception, so a failure partway through can
            // still return true for the fields already written.
            return vehicleDataHasChanged;
        }

        #endregion
    }
}
