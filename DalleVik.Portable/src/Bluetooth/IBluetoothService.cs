/*
 * Declares two contracts: IBluetoothDeviceSelector holds the chosen BluetoothDeviceInfo and a
 * per-device filter, while IBluetoothService enables the adapter, lists BTDevice entries, connects
 * with an IBluetoothHandler for callbacks, and writes raw bytes.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.Bluetooth
{
    public interface IBluetoothDeviceSelector
    {
        BluetoothDeviceInfo SelectedDevice { get; set; }
        bool ShouldSelect(BluetoothDeviceInfo deviceInfo);
    }

    public interface IBluetoothService
    {
        Task<bool> GetIsEnabled();
        bool EnableBluetooth();
        void Connect(BTDevice device, IBluetoothHandler handler);
        bool Disconnect(BTDevice device);
        Task<BTDevice[]> GetDevices();
        bool Write(BTDevice device, byte[] data);
    }
}
