/*
 * Event data holding two flags for a PIN change and gauge unlock; both default to false.
 */
using System;

namespace DalleVik.Portable.BluetoothLEMiniZeus
{
    public class GaugeValuesChangedEventArgs : EventArgs
    {
        public bool PinChanged { get; set; }
        public bool GaugeUnlocked { get; set; }


        public GaugeValuesChangedEventArgs()
        {

        }
    }
}
