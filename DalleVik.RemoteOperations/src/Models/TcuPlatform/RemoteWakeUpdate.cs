/*
 * Turns a remote command update for the remote wake code into a wake state plus a modifier that
 * qualifies it. The status picks the state: Processing gives Waking, Success gives Awake, and
 * anything else gives Asleep. The failure reason, read by ParseFailureReason, picks the modifier.
 * A contract with another code leaves Vin and dates null, State Unknown and StateModifier None.
 * IsTcuDeviceAwakeAndReady reads the resulting pair.
 */
using System;
using DalleVik.RemoteOperations.Contracts;
using DalleVik.RemoteOperations.Services.Platforms;

namespace DalleVik.RemoteOperations.Models.TcuPlatform
{
    public class RemoteWakeUpdate : ITcuCommandUpdate
    {
        public string Vin { get; protected set; }
        public TcuSubscriptionArgs.TcuSubscriptionOperations TcuOperation => TcuSubscriptionArgs.TcuSubscriptionOperations.RemoteCommandUpdates;
        public VehicleCommandCodes CommandCode => VehicleCommandCodes.RemoteWake;
        public DateTime? Timestamp { get; protected set; }
        public DateTime? ExpirationDateTime { get; protected set; }
        
        public RemoteWakeStates State { get; protected set; } = RemoteWakeStates.Unknown;
        public RemoteWakeStateModifiers StateModifier { get; protected set; } = RemoteWakeStateModifiers.None;

        public RemoteWakeUpdate(VehicleCommandUpdateContract vehicleCommandUpdateContract)
        {
            if(vehicleCommandUpdateContract.Code == (int)VehicleCommandCodes.RemoteWake)
                ParseRemoteWakeStatus(vehicleCommandUpdateContract);
        }

        /// <summary>
        /// Success counts as awake even when a failure reason is present: Success with LowBattery
        /// gives Awake and Limited, and Success with any other reason or none gives Awake and Full.
        /// </summary>
        protected void ParseRemoteWakeStatus(VehicleCommandUpdateContract vehicleCommandUpdateContract)
        {
            Vin = vehicleCommandUpdateContract.Vin;
            Timestamp = vehicleCommandUpdateContract.CreationDate;
            ExpirationDateTime = vehicleCommandUpdateContract.ExpirationDate;
            if (vehicleCommandUpdateContract.Status.IsEqualTo(
                VehicleCommandStatuses.Processing, StringComparison.InvariantCultureIgnoreCase))
            {
                State = RemoteWakeStates.Waking;
                StateModifier = RemoteWakeStateModifiers.None;
            }
            else if (vehicleCommandUpdateContract.Status.IsEqualTo(
                VehicleCommandStatuses.Success, StringComparison.InvariantCultureIgnoreCase))
            {
                State = RemoteWakeStates.Awake;
                switch (ParseFailureReason(vehicleCommandUpdateContract))
                {
                    case VehicleCommandFailureReasons.LowBattery:
                        StateModifier = RemoteWakeStateModifiers.Limited;
                        break;
                    default:
                        StateModifier = RemoteWakeStateModifiers.Full;
                        break;
                }
            }
            else
            {
                // For example, Failure with GetConnectedDevicesFailed gives Asleep and
                // PreventedByConnection. A reason string that does not parse comes back as None,
                // so it yields Asleep with modifier None; only other recognized reasons reach
                // Failure.
                State = RemoteWakeStates.Asleep;
                switch (ParseFailureReason(vehicleCommandUpdateContract))
                {
                    case VehicleCommandFailureReasons.None:
                        StateModifier = RemoteWakeStateModifiers.None;
                        break;
                    case VehicleCommandFailureReasons.LowBattery:
                        StateModifier = RemoteWakeStateModifiers.PreventedByBattery;
                        break;
                    case VehicleCommandFailureReasons.GetConnectedDevicesFailed:
                        StateModifier = RemoteWakeStateModifiers.PreventedByConnection;
                        break;
                    default:
                        StateModifier = RemoteWakeStateModifiers.Failure;
                        break;
                }
            }
        }

        /// <summary>
        /// Null or empty reason text gives None; otherwise the name or numeric text is parsed
        /// ignoring case, and a failed parse also gives None, so this step never throws for a bad
        /// reason string.
        /// </summary>
        protected VehicleCommandFailureReasons ParseFailureReason(VehicleCommandUpdateContract vehicleCommandUpdateContract)
        {
            VehicleCommandFailureReasons ret = VehicleCommandFailureReasons.None;
            if (string.IsNullOrEmpty(vehicleCommandUpdateContract.FailureReason))
                return ret;
            
            if (!Enum.TryParse(vehicleCommandUpdateContract.FailureReason, true, out ret))
                ret = VehicleCommandFailureReasons.None;

            return ret;
        }
    }
}
