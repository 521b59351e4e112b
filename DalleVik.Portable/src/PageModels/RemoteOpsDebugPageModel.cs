/*
 * Drives a debug screen that builds a sample remote-operations message for a chosen vehicle VIN
 * and subscription operation, then injects it into the AWS remote-ops connection as if it had
 * arrived over MQTT. Each selection property calls UpdateDefaultMessage on change, which resets
 * the status text and regenerates RemoteMessage from the current selections. PublishMessage turns
 * the selected operation and VIN into a topic, wraps RemoteMessage as an ASCII payload and fires
 * the connection's message-received event directly. Status lines build up in
 * SelectedRemoteOpsConnectionStatus. The constructor resolves the connection, starts connecting
 * without waiting, then sets every default selection in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using MQTTnet;
using MQTTnet.Packets;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.RemoteOperations.AWS;
using DalleVik.RemoteOperations.Helpers;
using DalleVik.RemoteOperations.Models;
using DalleVik.RemoteOperations.Services;
using DalleVik.RemoteOperations.Services.Platforms;

namespace DalleVik.Portable.PageModels
{
    public class RemoteOpsDebugPageModel : PageModelBase
    {
        private readonly IGarageService garageService;
        /// <summary>
        /// Resolved from the app's remote-operations host in the constructor; it is the single
        /// entry exposed through RemoteOpsConnections.
        /// </summary>
        readonly IAws4RemoteOpsConnection aws4RemoteOpsConnection;

        bool showDebugInfo;

        /// <summary>
        /// Creates a new one-element list on every read, so a bound picker gets a fresh instance
        /// each time the view asks for it.
        /// </summary>
        public List<IAws4RemoteOpsConnection> RemoteOpsConnections =>
            new List<IAws4RemoteOpsConnection> { aws4RemoteOpsConnection };

        IRemoteOpsConnection selectedRemoteOpsConnection;
        public IRemoteOpsConnection SelectedRemoteOpsConnection
        {
            get => selectedRemoteOpsConnection;
            set
            {
                // Re-selecting the same connection returns early, so the message is not
                // regenerated and any hand edits to RemoteMessage survive.
                if (Equals(selectedRemoteOpsConnection, value))
                    return;

                selectedRemoteOpsConnection = value;
                // Notifying on PublishMessageCommand makes the view re-read it, and each read
                // creates a new CommandEx.
                RaisePropertyChanged(nameof(PublishMessageCommand));
                // Runs before the change notification and overwrites both RemoteMessage and the
                // status text, so a hand-edited message is lost whenever the connection changes.
                UpdateDefaultMessage();
                RaisePropertyChanged(nameof(SelectedRemoteOpsConnection));
            }
        }

        string selectedRemoteOpsConnectionStatus;
        public string SelectedRemoteOpsConnectionStatus
        {
            get => selectedRemoteOpsConnectionStatus;
            protected set
            {
                // An ordinal comparison skips notifications when the text is identical.
                if (string.Equals(selectedRemoteOpsConnectionStatus, value, StringComparison.Ordinal))
                    return;

                selectedRemoteOpsConnectionStatus = value;
                RaisePropertyChanged(nameof(PublishMessageCommand));
                RaisePropertyChanged(nameof(SelectedRemoteOpsConnectionStatus));
            }
        }

        /// <summary>
        /// Rebuilt on every read from garage members that are Vehicle instances with a non-empty
        /// VIN, sorted with the default string comparer; duplicates are kept. For example, members
        /// VIN "B2", VIN "A1" and one non-vehicle give ["A1", "B2"]. An empty garage gives an empty
        /// list.
        /// </summary>
        public List<string> VehicleVinList
        {
            get
            {
                var list = new List<string>();

                // update vehicle vin list
                if (garageService.SkuGarageMembers.Any())
                {
                    list.AddRange(garageService.SkuGarageMembers.OfType<Vehicle>().
                        Where(a => !string.IsNullOrEmpty(a.Vin)).Select(a => a.Vin).OrderBy(a => a));
                }

                return list;
            }
        }

        string selectedVin;
        public string SelectedVin
        {
            get => selectedVin;
            set
            {
                if (string.Equals(selectedVin, value, StringComparison.Ordinal))
                    return;

                selectedVin = value;
                RaisePropertyChanged(nameof(PublishMessageCommand));
                UpdateDefaultMessage();
                RaisePropertyChanged(nameof(SelectedVin));
            }
        }

        /// <summary>
        /// Sorted by enum name rather than numeric value.
        /// </summary>
        public List<TcuSubscriptionArgs.TcuSubscriptionOperations> SubscriptionOperations =>
            Enum.GetValues(typeof(TcuSubscriptionArgs.TcuSubscriptionOperations)).Cast<TcuSubscriptionArgs.TcuSubscriptionOperations>().OrderBy(a => a.ToString()).ToList();

        TcuSubscriptionArgs.TcuSubscriptionOperations selectedOperation;
        public TcuSubscriptionArgs.TcuSubscriptionOperations SelectedOperation
        {
            get => selectedOperation;
            set
        {
                if (selectedOperation == value)
                    return;

                selectedOperation = value;
                // The operation decides which field group the view shows, so both computed
                // visibility flags are re-announced here.
                RaisePropertyChanged(nameof(ShowRemoteCommandUpdatesFields));
                RaisePropertyChanged(nameof(ShowRemoteCommandEligibilityFields));
                RaisePropertyChanged(nameof(PublishMessageCommand));
                UpdateDefaultMessage();
                RaisePropertyChanged(nameof(SelectedOperation));
            }
        }

        // Remote Commands
        public List<VehicleCommandCodes> VehicleCommandCodes =>
            Enum.GetValues(typeof(VehicleCommandCodes)).Cast<VehicleCommandCodes>().OrderBy(a => a.ToString()).ToList();

        VehicleCommandCodes selectedVehicleCommandCode;
        public VehicleCommandCodes SelectedVehicleCommandCode
        {
            get => selectedVehicleCommandCode;
            set
            {
                if (selectedVehicleCommandCode == value)
                    return;

                selectedVehicleCommandCode = value;
                UpdateDefaultMessage();
                RaisePropertyChanged(nameof(SelectedVehicleCommandCode));
            }
        }

        // Remote Commands
        public bool ShowRemoteCommandUpdatesFields =>
            SelectedOperation == TcuSubscriptionArgs.TcuSubscriptionOperations.RemoteCommandUpdates;

        /// <summary>
        /// Unlike the other enum lists, this one keeps declaration order.
        /// </summary>
        public List<VehicleCommandStatuses> VehicleCommandStatuses =>
            Enum.GetValues(typeof(VehicleCommandStatuses)).Cast<VehicleCommandStatuses>().ToList();

        VehicleCommandStatuses selectedCommandStatus;
        public VehicleCommandStatuses SelectedCommandStatus
        {
            get => selectedCommandStatus;
            set
            {
                if (selectedCommandStatus == value)
                    return;

                selectedCommandStatus = value;
                UpdateDefaultMessage();
                RaisePropertyChanged(nameof(SelectedCommandStatus));
            }
        }

        public List<VehicleCommandFailureReasons> VehicleCommandFailureReasons =>
            Enum.GetValues(typeof(VehicleCommandFailureReasons)).Cast<VehicleCommandFailureReasons>().ToList();

        VehicleCommandFailureReasons selectedCommandFailureReason;
        public VehicleCommandFailureReasons SelectedCommandFailureReason
        {
            get => selectedCommandFailureReason;
            set
            {
                if (selectedCommandFailureReason == value)
                    return;

                selectedCommandFailureReason = value;
                UpdateDefaultMessage();
                RaisePropertyChanged(nameof(SelectedCommandFailureReason));
            }
        }

        public bool ShowRemoteCommandEligibilityFields =>
            SelectedOperation == TcuSubscriptionArgs.TcuSubscriptionOperations.RemoteCommandEligibility;

        bool isCommandEligible;
        public bool IsCommandEligible
        {
            get => isCommandEligible;
            set
            {
                if (isCommandEligible == value)
                    return;

                isCommandEligible = value;
                UpdateDefaultMessage();
                RaisePropertyChanged(nameof(IsCommandEligible));
            }
        }

        public List<VehicleCommandIneligibleReasons> VehicleCommandIneligibleReasons =>
             Enum.GetValues(typeof(VehicleCommandIneligibleReasons)).Cast<VehicleCommandIneligibleReasons>().OrderBy(a => a.ToString()).ToList();

        VehicleCommandIneligibleReasons selectedVehicleCommandIneligibleReason;
        public VehicleCommandIneligibleReasons SelectedVehicleCommandIneligibleReason
        {
            get => selectedVehicleCommandIneligibleReason;
            set
            {
                if (selectedVehicleCommandIneligibleReason == value)
                    return;

                selectedVehicleCommandIneligibleReason = value;
                UpdateDefaultMessage();
                RaisePropertyChanged(nameof(SelectedVehicleCommandIneligibleReason));
            }
        }

        DateTime? thresholdDate;
        public DateTime? ThresholdDate
        {
            get => thresholdDate;
            set
            {
                // A null stored date compared with a null value counts as equal and returns early.
                if (Equals(ThresholdDate, value))
                    return;

                thresholdDate = value;
                UpdateDefaultMessage();
                RaisePropertyChanged(nameof(ThresholdDate));
            }
        }

        string remoteMessage;
        public string RemoteMessage
        {
            get => remoteMessage;
            set
            {
                // Setting the message does not call UpdateDefaultMessage, so user edits persist
                // until the next selection change.
                if (string.Equals(remoteMessage, value, StringComparison.Ordinal))
                    return;

                remoteMessage = value;
                RaisePropertyChanged(nameof(PublishMessageCommand));
                RaisePropertyChanged(nameof(RemoteMessage));
            }
        }

        public CommandEx PublishMessageCommand => new CommandEx(() => PublishMessage());
        /// <summary>
        /// Runs synchronously and always returns a completed task. With no connection selected
        /// nothing happens and the status stays as it was. If the connection reports it is not
        /// connected, the attempt stops after a status line. The event is fired only for the
        /// concrete Aws4RemoteOpsConnection type. For any other implementation that step is
        /// skipped, but the closing status line is still appended.
        /// </summary>
        public Task PublishMessage()
        {
            try
            {
                if (SelectedRemoteOpsConnection != null)
                {
                    ClearStatus();
                    AppendToStatus($"Publishing message ...");

                    if (!SelectedRemoteOpsConnection.IsConnected)
                    {
                        AppendToStatus($"IsConnected=false - cannot publish message!");
                        return Task.CompletedTask;
                    }

                    var topic = BuildTopicForVin(SelectedOperation, SelectedVin);
                    AppendToStatus($"   Topic is '{topic}'");

                    if (SelectedRemoteOpsConnection is Aws4RemoteOpsConnection aws4Connection)
                    {
                        // Encoding.ASCII turns characters outside ASCII into '?'. A null
                        // RemoteMessage makes GetBytes throw, which the catch below reports.
                        var msg = Encoding.ASCII.GetBytes(RemoteMessage);
                        var segment = new ArraySegment<byte>(msg);
                        var mqttMessage = new MqttApplicationMessage
                        {
                            Topic = topic,
                            PayloadSegment = segment
                        };

                        // Wraps the message in receive-event arguments with a new Guid string as
                        // the client id, a blank publish packet and null as the last argument.
                        // Subscribers then see it as an incoming message.
                        var eventArgs = new RemoteOpsMessageReceivedArgs(new MqttApplicationMessageReceivedEventArgs(Guid.NewGuid().ToString(), mqttMessage, new MqttPublishPacket(), null));
                        aws4Connection.ManuallyFireMessageReceivedEvent(eventArgs);
                    }

                    AppendToStatus($"... message manually published to app.");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                AppendToStatus($"ERROR: '{e.Message}'");
            }

            return Task.CompletedTask;
        }

        public CommandEx ClearStatusCommand => new CommandEx(() =>
        {
            ClearStatus();
        });

        public void ClearStatus()
        {
            // AppendToStatus builds on whatever text is here, so clearing first starts a fresh
            // log.
            SelectedRemoteOpsConnectionStatus = string.Empty;
        }

        //-------------------------------------------------------------------------------
        public RemoteOpsDebugPageModel(IGarageService garageService)
        {
            this.garageService = garageService;

            // GetRequiredService throws if the host has no IAws4RemoteOpsConnection registered.
            aws4RemoteOpsConnection = App.CurrentRemoteOperationsHost.Services.GetRequiredService<IAws4RemoteOpsConnection>();
            // Connect is started but not awaited. The status lines written while the defaults are
            // set below may therefore still report IsConnected='False'.
            aws4RemoteOpsConnection.Connect().Forget();

            // The VIN falls back in order: the selected garage member's VIN if it is a vehicle
            // with one, else the first sorted VIN from VehicleVinList, else null.
            var selectedVin = (this.garageService.SelectedGarageMember as Vehicle)?.Vin;
            SelectedRemoteOpsConnection = RemoteOpsConnections?.FirstOrDefault();
            SelectedVin = !string.IsNullOrEmpty(selectedVin) ? selectedVin : VehicleVinList.FirstOrDefault();
            // Each setter below calls UpdateDefaultMessage, so the message is rebuilt several
            // times during construction. Only the state after the last assignment matters.
            SelectedOperation = TcuSubscriptionArgs.TcuSubscriptionOperations.Alerts;

            SelectedVehicleCommandCode = RemoteOperations.Models.VehicleCommandCodes.IgnitionSecurity;
            SelectedCommandStatus = RemoteOperations.Models.VehicleCommandStatuses.Success;
            SelectedCommandFailureReason = RemoteOperations.Models.VehicleCommandFailureReasons.None;

            IsCommandEligible = true;
            SelectedVehicleCommandIneligibleReason = RemoteOperations.Models.VehicleCommandIneligibleReasons.None;
            // Defaults the threshold to five minutes before the current UTC time. At 12:00 UTC it
            // becomes 11:55 UTC.
            ThresholdDate = DateTime.UtcNow.AddMinutes(-5);
        }

        /// <summary>
        /// Builds subscription args for just this VIN and takes the first topic. A null VIN is
        /// passed through unchanged, and First throws if no topics result.
        /// </summary>
        private string BuildTopicForVin(TcuSubscriptionArgs.TcuSubscriptionOperations operation, string vin)
        {
            var topic = string.Empty;

            var subscription = new TcuSubscriptionArgs(operation, new[] { vin });
            topic = subscription.Topics.First().Topic;

            return topic;
        }

        private void UpdateDefaultMessage()
        {
            // Replaces the whole status with one line. With no connection selected the null
            // interpolates as empty, giving IsConnected=''.
            var status = $"RemoteOpsConnection:  IsConnected='{SelectedRemoteOpsConnection?.IsConnected}'";
            SelectedRemoteOpsConnectionStatus = status;

            // Any operation without a case here leaves RemoteMessage unchanged from the previous
            // selection.
            switch (SelectedOperation)
            {
                case TcuSubscriptionArgs.TcuSubscriptionOperations.Alerts:
                    // The alert sample uses fixed values: an EvLowBattery alert with "20", "20",
                    // "Created" and the EvStoredEnergySourceLevel signal.
                    RemoteMessage = TcuOperationMessages.GetForAlertNotificationForVin(SelectedVin,
                        RemoteOperations.Models.TcuPlatform.AlertNotificationTypes.EvLowBattery.ToString(),
                        "20", "20", "Created", "EvStoredEnergySourceLevel");
                    break;
                case TcuSubscriptionArgs.TcuSubscriptionOperations.Telemetry:
                    // The telemetry sample is fixed at 20 for BatteryVoltage and does not depend
                    // on the command selections.
                    RemoteMessage = TcuOperationMessages.GetForTelemetryUpdatesOnVin(SelectedVin, "Battery", 20d, "BatteryVoltage");
                    break;
                case TcuSubscriptionArgs.TcuSubscriptionOperations.RemoteCommandEligibility:
                    // Only this case and the command-updates case use the command-related
                    // selections. Those setters still regenerate the message for other operations,
                    // but it comes out the same.
                    RemoteMessage = TcuOperationMessages.GetForCommandEligibilityUpdatesOnVin(SelectedVin,
                        SelectedVehicleCommandCode, IsCommandEligible, SelectedVehicleCommandIneligibleReason,
                        ThresholdDate);
                    break;
                case TcuSubscriptionArgs.TcuSubscriptionOperations.RemoteCommandUpdates:
                    RemoteMessage = TcuOperationMessages.GetForRemoteCommandUpdatesOnVin(SelectedVin,
                        SelectedVehicleCommandCode, SelectedCommandStatus, SelectedCommandFailureReason);
                    break;
            }
        }

        private void AppendToStatus(string status)
        {
            // A StringBuilder seeded with null starts empty. After ClearStatus, appending
            // "Publishing message ..." yields that text plus a newline. Each call raises a
            // property change through the setter.
            var sb = new StringBuilder(SelectedRemoteOpsConnectionStatus);
            sb.AppendLine(status);
            SelectedRemoteOpsConnectionStatus = sb.ToString();
        }
    }
}
