/*
 * Declares a stream-based connection configured by a BluetoothConnectionName and a service id
 * string, connected through SeekForDeviceAndConnect, exposing input and output streams, and
 * raising IsConnectedChanged with a bool.
 */
using System;
using System.IO;

namespace DalleVik.Portable.Bluetooth
{
    public interface IConnectionManager
    {
        void SetName(BluetoothConnectionName name);
        void SetServiceID(string id);
        System.Threading.Tasks.Task SeekForDeviceAndConnect();
        void Disconnect();
        Stream GetInputStream();
        Stream GetOutputStream();
        bool IsConnected();

        bool IsDataAvailableOnInputStream();

        event EventHandler<bool> IsConnectedChanged;
    }
}
