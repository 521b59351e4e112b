/*
 * Adds to IConnectionManager a device search-and-connect, a connected check and a bool-carrying
 * IsConnectedChanged event.
 */
using System;
using System.Threading.Tasks;

namespace DalleVik.Portable.Bluetooth
{
    public interface ITextProtocolConnectionManager : IConnectionManager
    {
        event EventHandler<bool> IsConnectedChanged;
        Task SeekForDeviceAndConnect();
        bool IsConnected();
    }
}
