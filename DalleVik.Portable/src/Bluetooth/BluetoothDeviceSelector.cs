namespace DalleVik.Portable.Bluetooth
{
    /// <summary>
    /// Offers each paired device while none is selected; the display handler selects the one that answers its handshake.
    /// </summary>
    public class BluetoothDeviceSelector : IBluetoothDeviceSelector
    {
        public BluetoothDeviceInfo SelectedDevice { get; set; }

        public bool ShouldSelect(BluetoothDeviceInfo deviceInfo) => SelectedDevice == null;
    }
}
