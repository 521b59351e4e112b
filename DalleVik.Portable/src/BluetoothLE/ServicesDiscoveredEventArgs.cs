/*
 * Event data with no fields, so only its type carries meaning.
 */
using System;


namespace DalleVik.Portable.BluetoothLE
{
    public class ServicesDiscoveredEventArgs : EventArgs
    {
        public ServicesDiscoveredEventArgs()
        {
        }
    }
}
