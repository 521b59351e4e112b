/*
 * Applies remote-command eligibility updates received over MQTT to vehicles held in the garage,
 * acting only on the RemoteWake command code. Two entry points feed it: ProcessMessage takes a raw
 * message with its parsed contract, while the ProcessCommandUpdate overloads take already-typed
 * updates, singly or in sequence. Both find the vehicle by VIN among the garage members and pass
 * its connected data and a CommandEligibilityUpdate to ParseRemoteWakeResponse. They upsert the
 * vehicle through the repository only when that method reports a change. ProcessMessage also shows
 * the resulting eligibility state in an alert on the main thread.
 */
using Acr.UserDialogs;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using DalleVik.RemoteOperations.Contracts;
using DalleVik.RemoteOperations.Models;
using DalleVik.RemoteOperations.Models.TcuPlatform;
using DalleVik.RemoteOperations.Services.Platforms;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DalleVik.Portable.Services.RemoteOperations;

namespace DalleVik.Portable.Services.RemoteOperations
{
    public class VehicleCommandEligibilityHandler : IRemoteOpsMessageHandler, IEnableLogger
    {
        /// <summary>
        /// The garage is searched in memory for the vehicle whose Vin matches. The repository is
        /// only written to, and only for changed vehicles.
        /// </summary>
        private readonly IGarageService garageService;
        private readonly IRepository<Vehicle> vehicleRepository;
        private bool showDebugInfo = true;

        public VehicleCommandEligibilityHandler(IGarageService garageService, 
            IRepository<Vehicle> vehicleRepository)
        {
            this.garageService = garageService;
            this.vehicleRepository = vehicleRepository;
        }

        public string OperationKey => TcuSubscriptionArgs.TcuSubscriptionOperations.RemoteCommandEligibility.ToString();

        /// <summary>
        /// Nothing happens unless the args are TcuSubscriptionArgs, the VIN parsed from the message
        /// is non-empty and the ResponseDto is an eligibility contract. Any exception is logged by
        /// the outer catch rather than rethrown.
        /// </summary>
        public async Task ProcessMessage<T>(RemoteOpsMessageReceivedArgs message, T subscriptionArgs) where T : IRemoteOpsSubscriptionArgs
        {
            try
            {
                if (subscriptionArgs is TcuSubscriptionArgs tcuArgs)
                {
                    var vehicleVin = tcuArgs.ParseVehicleVinFromMessage(message);
                    Console.WriteLine($"[MQTT] Processing message of TCU Operation '{tcuArgs.SubscriptionOperation}' for Vehicle '{vehicleVin}'.");
                    if (!string.IsNullOrEmpty(vehicleVin))
                    {
                        if (message.ResponseDto is VehicleCommandEligibilityContract commandEligibility)
                        {
                            var vehicle = this.garageService.GarageMembers.OfType<Vehicle>().FirstOrDefault(a => a.Vin == vehicleVin);
                            // Also returns early when the contract carries an empty eligibility
                            // list, since there is nothing to apply.
                            if (vehicle == null || vehicle.ConnectedVehicleData == null || (!commandEligibility.CodeEligibilities?.Any() ?? false))
                            {
                                Console.WriteLine($"[MQTT] Vehicle '{vehicleVin}' could either not be found in the garage, or has no connected vehicle data support - no message update can occur.");
                                return;
                            }

                            var value = vehicle.ConnectedVehicleData;

                            bool vehicleDataHasChanged = false;
                            var tempDialogText = new StringBuilder();
                            tempDialogText.AppendLine("Eligibility Updates:");
                            // Each Code is parsed as an integer and compared with the RemoteWake
                            // enum value. A non-numeric code throws, and the outer catch logs it
                            // and skips the remaining items, the upsert and the alert.
                            foreach (var item in commandEligibility.CodeEligibilities)
                            {
                                if (Int32.Parse(item.Code) == (int)VehicleCommandCodes.RemoteWake)
                                {
                                    // The update details come from the first
                                    // CommandEligibilityUpdate in the message's
                                    // AdditionalProperties rather than from the contract item. If
                                    // none is present, ParseRemoteWakeResponse gets null and
                                    // reports no change.
                                    vehicleDataHasChanged = this.ParseRemoteWakeResponse(value, message.AdditionalProperties.OfType<CommandEligibilityUpdate>().FirstOrDefault());
                                    // Read after the update, so the dialog shows the stored state
                                    // that results rather than the incoming values.
                                    tempDialogText.AppendLine($"  RemoteWakeEligibility='{value.IsCommandCodeSupported(VehicleCommandCodes.RemoteWake)}' Modifier='{value.FindCommandModifier(VehicleCommandCodes.RemoteWake)}'");
                                }
                                else
                                {
                                    Console.WriteLine($"[MQTT] WARNING: {this}.{nameof(ProcessMessage)}(): CommandEligiblityContract.Code value of '{item.Code}' is not yet supported!");
                                }
                            }

                            if (vehicleDataHasChanged)
                            {
                                await this.vehicleRepository.Upsert(vehicle);
                            }

                            // Dialog failures are swallowed here, so an alert problem never
                            // reaches the outer error log after the data has already been saved.
                            try
                            {
                                var dialogService = AppIoC.Resolve<IUserDialogs>();
                                var threadingHelper = AppIoC.Resolve<IThreadInvocationHelper>();
                                if (dialogService != null && threadingHelper != null)
                                {
                                    // Forget starts the alert, titled with the message topic,
                                    // without awaiting it, so ProcessMessage does not wait on the
                                    // dialog.
                                    threadingHelper.InvokeOnMainThreadAsync(() => dialogService.AlertAsync(tempDialogText.ToString(), message.Topic.Topic)).Forget();
                                }
                            }
                            catch (Exception) { }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                this.Log().Error(ex, "Failed to process message.");
            }
        }

        /// <summary>
        /// Updates are applied one after another, each awaited before the next, so repository
        /// upserts do not overlap. Each call handles its own errors.
        /// </summary>
        public async Task ProcessCommandUpdate(IEnumerable<ITcuCommandUpdate> commandUpdates)
        {
            foreach (var item in commandUpdates)
            {
                await this.ProcessCommandUpdate(item);
            }
        }

        public async Task ProcessCommandUpdate(ITcuCommandUpdate commandUpdate)
        {
            // A null update yields a null operation, which fails this check, so null is logged and
            // ignored rather than throwing.
            if (commandUpdate?.TcuOperation != TcuSubscriptionArgs.TcuSubscriptionOperations.RemoteCommandEligibility)
            {
                Console.WriteLine($"[MQTT] This {nameof(VehicleCommandEligibilityHandler)} is not designed to process the incoming data, defined as '{commandUpdate?.TcuOperation}'");
                return;
            }

            try
            {
                var vehicleVin = commandUpdate.Vin;
                Console.WriteLine($"[MQTT] Processing command update to TCU Operation '{commandUpdate.CommandCode}' code for Vehicle '{vehicleVin}'. ({this})");
                var vehicle = this.garageService.GarageMembers.OfType<Vehicle>().FirstOrDefault(a => a.Vin == vehicleVin);
                if (vehicle == null || vehicle.ConnectedVehicleData == null)
                {
                    Console.WriteLine($"[MQTT] Vehicle '{vehicleVin}' could either not be found in the garage, or has no connected vehicle data support - no eligibility update can occur.");
                    return;
                }

                var value = vehicle.ConnectedVehicleData;
                bool vehicleDataHasChanged = false;
                if (commandUpdate.CommandCode == VehicleCommandCodes.RemoteWake)
                {
                    // A RemoteWake update that is not a CommandEligibilityUpdate leaves the data
                    // untouched, and nothing is saved.
                    if (commandUpdate is CommandEligibilityUpdate eligibilityUpdate)
                    {
                        vehicleDataHasChanged = this.ParseRemoteWakeResponse(value, eligibilityUpdate);
                    }
                }
                else
                {
                    Console.WriteLine($"[MQTT] Processing of command eligibility to TCU Operation '{commandUpdate.CommandCode} code is not yet supported!");
                }

                if (vehicleDataHasChanged)
                {
                    await this.vehicleRepository.Upsert(vehicle);
                }

                Console.WriteLine($"[MQTT] Vehicle command code '{commandUpdate.CommandCode}' eligibility data has processed. Has vehicle data changed='{vehicleDataHasChanged}'");
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to process incoming MQTT message.");
            }
        }

        /// <summary>
        /// Returns true only when the stored RemoteWake entry was rewritten. Null inputs or an
        /// exception give false.
        /// </summary>
        protected bool ParseRemoteWakeResponse(ITcuConnectedData vehicleData, CommandEligibilityUpdate commandEligibilityUpdate)
        {
            var dataChanged = false;

            try
            {
                if (vehicleData == null || commandEligibilityUpdate == null)
                {
                    return dataChanged;
                }

                var isVehicleWakeEligible = vehicleData.IsCommandCodeSupported(VehicleCommandCodes.RemoteWake);
                var vehicleWakeEligibleModifier = vehicleData.FindCommandModifier(VehicleCommandCodes.RemoteWake);
                // The modifier is compared as a string, so a difference in either eligibility or
                // modifier triggers a write. For example, if the stored entry is eligible with
                // modifier "A" and the update is eligible with modifier "B", the add branch runs
                // with "B". If both already match, nothing is called and false is returned.
                if (isVehicleWakeEligible != commandEligibilityUpdate.IsEligible || vehicleWakeEligibleModifier != commandEligibilityUpdate.IsEligibleModifier.ToString())
                {
                    if (commandEligibilityUpdate.IsEligible)
                    {
                        vehicleData.AddEligibleCommandCode(VehicleCommandCodes.RemoteWake, commandEligibilityUpdate.IsEligibleModifier.ToString());
                    }
                    else
                    {
                        vehicleData.RemoveEligibleCommandCode(VehicleCommandCodes.RemoteWake);
                    }

                    // Set only after the add or remove succeeded, so a throw inside them leaves
                    // the result false.
                    dataChanged = true;
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to parse RemoteWake Eligibility response message.");
            }

            return dataChanged;
        }
    }
}
