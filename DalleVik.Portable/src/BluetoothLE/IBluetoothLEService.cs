/*
 * Declares a BLE device service: initialize, start and stop scanning with an IsScanning flag,
 * collect found devices as IBluetoothLEEnabled models, scan for one identifier with an optional
 * callback, and disconnect a device.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace DalleVik.Portable.BluetoothLE
{
    public interface IBluetoothLEService
    {
        bool IsScanning { get; }

        ObservableCollection<IBluetoothLEEnabled> DiscoveredDevices { get; set; }

        void Initialize();

        Task<bool> StartScanningForDevices();

        void StopScanningForDevices();

        Task ScanForDevice(string bleDeviceIdentifier, System.Action<Plugin.BluetoothLE.IDevice> onDeviceFound = null);

        Task DisconnectDevice(IBluetoothLEEnabled device);
    }
}
