/*
 * Declares four settable strings describing a BLE device: identifier, name, and its advertised
 * name and description.
 */
namespace DalleVik.Portable.BluetoothLE
{
    public interface IBluetoothLEEnabled
    {
        string BleDeviceIdentifier { get; set; }

        string BleDeviceName { get; set; }

        string AdvertisedBleDeviceName { get; set; }

        string AdvertisedBleDeviceDescription { get; set; }
    }
}
