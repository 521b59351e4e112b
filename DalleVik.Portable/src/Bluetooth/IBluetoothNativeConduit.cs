/*
 * Declares the platform-side Bluetooth channel: it starts and ends a native session for a
 * BluetoothDeviceInfo, reports device removal, and moves bytes through MemoryStream buffers with a
 * byte count and millisecond timeout, each returning a bool.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace DalleVik.Portable.Bluetooth
{
    public interface IBluetoothNativeConduit
    {
        Task AttemptAppStartConnection();
        Task StartNativeSessionAsync(BluetoothDeviceInfo device);

        event EventHandler<BluetoothDeviceInfo> BluetoothDeviceRemoved;

        Func<BluetoothDeviceInfo, Task> StartSessionAsync { get; set; }

        bool IsBluetoothOn();
        void EndNativeSession();
        void Init();
        bool Write(MemoryStream data, int bytesToWrite, int timeoutInMs);
        bool Read(MemoryStream data, int bytesToRead, int timeoutInMs);
    }
}
