/*
 * Event data bundling four status flags with the advertised device name and three display version
 * strings. Every property is plainly settable and stays false or null until the code raising the
 * event fills it.
 */
using System;

namespace DalleVik.Portable.BluetoothLEMiniZeus
{
    public class VehicleInfoEventArgs : EventArgs
    {
        public bool IsPasscodeSet { get; set; }
        public bool IsGaugeUnlocked { get; set; }
        public bool IsConnectedToVehicle { get; set; }
        public bool IsHelmetServiceDiscovered { get; set; }

        public string AdvertisedBleDeviceName { get; set; }
        public string DisplayFirmwareVersion { get; set; }
        public string DisplayHardwareVersion { get; set; }
        public string DisplayBLEFirmwareVersion { get; set; }


        public VehicleInfoEventArgs()
        {
        }


    }
}
