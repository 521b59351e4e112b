using DalleVik.Portable.BluetoothLE;

namespace DalleVik.Portable.Models
{
    /// <summary>
    /// The Bluetooth LE identity of the vehicle's gauge, which the gauge pairing and settings read and keep.
    /// </summary>
    public partial class Vehicle : IBluetoothLEEnabled
    {
        string bleDeviceIdentifier, bleDeviceName, advertisedBleDeviceName, advertisedBleDeviceDescription;

        public string BleDeviceIdentifier { get => bleDeviceIdentifier; set => Set(ref bleDeviceIdentifier, value); }
        public string BleDeviceName { get => bleDeviceName; set => Set(ref bleDeviceName, value); }
        public string AdvertisedBleDeviceName { get => advertisedBleDeviceName; set => Set(ref advertisedBleDeviceName, value); }
        public string AdvertisedBleDeviceDescription { get => advertisedBleDeviceDescription; set => Set(ref advertisedBleDeviceDescription, value); }
    }
}
