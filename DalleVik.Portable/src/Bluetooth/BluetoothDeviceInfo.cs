namespace DalleVik.Portable.Bluetooth
{
    /// <summary>
    /// Information about a Bluetooth device.
    /// </summary>
    public class BluetoothDeviceInfo
    {
        /// <summary>
        /// Device name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Bluetooth protocol string.
        /// </summary>
        public string ProtocolString { get; set; }
        /// <summary>
        /// Device address.
        /// </summary>
        public string Address { get; set; }
    }
}
