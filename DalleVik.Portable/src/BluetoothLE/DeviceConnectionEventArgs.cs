/*
 * Event data that carries a BleDevice and a text error message.
 */
using System;


namespace DalleVik.Portable.BluetoothLE
{
    public class DeviceConnectionEventArgs : EventArgs
    {
        public BleDevice Device;
        public String ErrorMessage;
    }
}
