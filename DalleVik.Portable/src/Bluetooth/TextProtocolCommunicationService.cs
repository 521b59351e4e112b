using System;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.Messages;

namespace DalleVik.Portable.Bluetooth
{
    /// <summary>
    /// Implementation of the communication service that's responsible for exchanging information with the Electronic Control Unit (ECU).
    /// </summary>
    public class TextProtocolCommunicationService : ITextProtocolCommunicationService, IDisposable
    {
        /// <summary>
        /// 17 characters, the length of a standard VIN. Returned whenever the ECU gives no usable
        /// reply.
        /// </summary>
        public const string DefaultVin = "XXXXXXXXXXXXXXXXX";
        public const string DefaultFirmwareVersion = "1.0.0";

        private IProtocolHandler protocolHandler;
        private IConnectionManager connectionManager;

        public TextProtocolCommunicationService(ITextProtocolConnectionManager textProtocolConnectionManager,
           IEventHub eventHub,
            IThreadInvocationHelper threadHelper)
        {
            connectionManager = textProtocolConnectionManager;
            // The handler is created and owned here and is disposed with this service.
            protocolHandler = new TextProtocolHandler(connectionManager, eventHub, threadHelper);
        }

        public void Dispose()
        {
            // Both fields are cleared, so no member may be called after Dispose, and Dispose
            // itself may run only once.
            connectionManager = null;

            protocolHandler.Dispose();
            protocolHandler = null;
        }

        /// <summary>
        /// Returns true if the vehicle is connected via Bluetooth.
        /// </summary>
        public bool IsConnectedToVehicleOverBluetooth()
        {
            return connectionManager.IsConnected();
        }

        /// <summary>
        /// Method to request info whether winch is installed or not.
        /// </summary>
        public async Task<bool> IsWinchInstalled()
        {
            bool isWinchInstalled = false;
            // ConfigureAwait(false) frees only this method's continuation from the caller's
            // context. Callers awaiting it still resume on their own context.
            TextProtocolMessage message = await protocolHandler.GetValue(BluetoothCommand.IsWinchInstalled).ConfigureAwait(false);
            // A missing reply and a reply of another type both yield false, so false means "not
            // installed or unknown".
            if (message != null && message.MsgType == MessageType.IsWinchInstalled)
            {
                isWinchInstalled = message.IsWinchInstalled;
            }
            return isWinchInstalled;
        }

        /// <summary>
        /// Method to request info whether winch is in plow mode or not.
        /// </summary>
        public async Task<bool> IsInPlowMode()
        {
            bool isInPlowMode = false;
            TextProtocolMessage message = await protocolHandler.GetValue(BluetoothCommand.IsInPlowMode).ConfigureAwait(false);
            // As above, false covers both "not in plow mode" and "no valid reply".
            if (message != null && message.MsgType == MessageType.IsInPlowMode)
            {
                isInPlowMode = message.IsInPlowMode;
            }
            return isInPlowMode;
        }

        /// <summary>
        /// Method used to send winch command with information to start winch
        /// and roll in a winch cable.
        /// </summary>
        public async Task SendWinchInCommand()
        {
            // Nothing is read back, so the caller learns only that sending finished, not whether
            // the ECU acted.
            await protocolHandler.SendCommand(BluetoothCommand.WinchIn).ConfigureAwait(false);

        }

        /// <summary>
        /// Method used to send winch command with information to start winch
        /// and roll out a winch cable.
        /// </summary>
        public async Task SendWinchOutCommand()
        {
            await protocolHandler.SendCommand(BluetoothCommand.WinchOut);
        }

        public async Task SendWinchStopCommand()
        {
            await protocolHandler.SendCommand(BluetoothCommand.WinchStop).ConfigureAwait(false);
        }

        /// <summary>
        /// A method to get VIN from the vehicle's Electronic Control Unit (ECU).
        /// </summary>
        /// <returns>Vehicle VIN as a string in case of success, default VIN otherwise.</returns>
        public async Task<string> GetVin()
        {
            TextProtocolMessage message = await protocolHandler.GetValue(BluetoothCommand.GetVin).ConfigureAwait(false);
            // Any non-null Response is passed through as is, including an empty string. Only a
            // null reply or a null response falls back to DefaultVin.
            if (message != null && message.Response != null)
            {
                return message.Response;
            }

            return DefaultVin;
        }

        /// <summary>
        /// A method to get firmware version from the vehicle's Electronic Control Unit (ECU).
        /// Currently, this is implemented as a stub, since TextProtocol doesn't support this method.
        /// </summary>
        /// <returns>Vehicle firmware version as a string in case of success, default firmware version otherwise.</returns>
        public async Task<string> GetFirmwareVersion()
        {
            // Completes synchronously. This always returns DefaultFirmwareVersion and never
            // contacts the ECU.
            await Task.Delay(0);
            return DefaultFirmwareVersion;
        }
    }

    /// <summary>
    /// State of the connection with the Electronic Control Unit (ECU).
    /// </summary>
    public class TextProtocolDisconnectedCommunicationService : ITextProtocolCommunicationService, IDisposable
    {
        /// <summary>
        /// Used while no ECU link exists. Queries answer false, commands do nothing, and reads
        /// return the shared defaults, so callers need no null checks.
        /// </summary>
        public TextProtocolDisconnectedCommunicationService()
        {
        }

        /// <summary>
        /// Returns true if the vehicle is connected via Bluetooth.
        /// </summary>
        public bool IsConnectedToVehicleOverBluetooth()
        {
            return false;
        }
        /// <summary>
        /// Method to request info whether the current winch mode is Plow or not.
        /// </summary>
        public async Task<bool> IsInPlowMode()
        {
            // Task.Delay(0) returns an already completed task, so each method in this class
            // finishes synchronously.
            await Task.Delay(0);
            return false;
        }
        /// <summary>
        /// Method to request info whether winch is installed or not.
        /// </summary>
        public async Task<bool> IsWinchInstalled()
        {
            await Task.Delay(0);
            return false;
        }

        /// <summary>
        /// Method to start winch, rolling in a winch cable, sent directly to Electronic Control Unit (ECU).
        /// </summary>
        public async Task SendWinchInCommand()
        {
            await Task.Delay(0);
        }
        /// <summary>
        /// Method to start winch, rolling out a winch cable, sent directly to Electronic Control Unit (ECU).
        /// </summary>
        public async Task SendWinchOutCommand()
        {
            await Task.Delay(0);
        }

        public async Task SendWinchStopCommand()
        {
            await Task.Delay(0);
        }

        /// <summary>
        /// A method to get VIN from the vehicle's Electronic Control Unit (ECU).
        /// </summary>
        /// <returns>Vehicle VIN as a string in case of success, default VIN otherwise.</returns>
        public async Task<string> GetVin()
        {
            await Task.Delay(0);
            return TextProtocolCommunicationService.DefaultVin;
        }

        /// <summary>
        /// A method to get firmware version from the vehicle's Electronic Control Unit (ECU).
        /// </summary>
        /// <returns>Vehicle firmware version as a string in case of success, default firmware version otherwise.</returns>
        public async Task<string> GetFirmwareVersion()
        {
            await Task.Delay(0);
            return TextProtocolCommunicationService.DefaultFirmwareVersion;
        }

        public void Dispose()
        {
        }
    }
}
