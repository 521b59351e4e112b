/*
 * Event data that carries a single BleDevice and nothing else.
 */
using System;


namespace DalleVik.Portable.BluetoothLE
{
    public class DeviceDiscoveredEventArgs : EventArgs
    {
        public BleDevice Device;
    }
}
