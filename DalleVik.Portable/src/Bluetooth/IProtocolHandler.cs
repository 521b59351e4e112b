/*
 * Declares a disposable handler that sends a BluetoothCommand, or returns a TextProtocolMessage
 * for one.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;

namespace DalleVik.Portable.Bluetooth
{
    public interface IProtocolHandler : IDisposable
    {
        Task SendCommand(BluetoothCommand command);

        Task<TextProtocolMessage> GetValue(BluetoothCommand command);
    }
}
