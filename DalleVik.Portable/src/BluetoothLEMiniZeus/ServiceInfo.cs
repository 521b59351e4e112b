/*
 * Pairs a Bluetooth LE GATT service with a display name, chosen in the constructor by comparing
 * the upper-cased UUID text with five upper-case constants using ordinal equality. There is no
 * fallback branch and Name has no setter, so an unrecognised service keeps Name null for the
 * object's lifetime. Service stays reassignable, but Name never follows such a change.
 */
using System;
using Plugin.BluetoothLE;


namespace DalleVik.Portable.BluetoothLEMiniZeus
{
    public class ServiceInfo
    {
        public const string MY185PolarisGeofenceServiceUUID = "DBAFE810-03ED-4625-AEA4-2E901CD3DD45";
        public const string MY185PolarisGPSServiceUUID = "6E3853A1-96A5-40E5-A078-E722CB790CEC";
        public const string MY185PolarisiNEMOServiceUUID = "637C9E26-86CF-40AB-94CC-9F0C5EA13EA4";
        public const string MY185PolarisVehicleInfoServiceUUID = "8C9E5EEC-A54F-44BD-B69A-14072925F857";
        public const string MY21PolarisHelmetServiceUUID = "2C5A8E9A-EAC8-4E89-B43E-782263816DD0";

        public ServiceInfo(IGattService service)
        {
            this.Service = service;

            // Upper-casing lets lower-case UUID text match; for example
            // "2c5a8e9a-eac8-4e89-b43e-782263816dd0" becomes the helmet service constant and
            // selects its name.
            string uuid = service.Uuid.ToString().ToUpper();

            if (uuid == MY185PolarisGeofenceServiceUUID)
            {
                Name = "Contoso Geofence Service";
            }
            else if (uuid == MY185PolarisGPSServiceUUID)
            {
                Name = "Contoso GPS Service";
            }
            else if (uuid == MY185PolarisiNEMOServiceUUID)
            {
                Name = "Contoso iNEMO Service";
            }
            else if (uuid == MY185PolarisVehicleInfoServiceUUID)
            {
                Name = "Contoso Vehicle Info Service";
            }
            else if (uuid == MY21PolarisHelmetServiceUUID)
            {
                Name = "Contoso Helmet Service";
            }
        }

        public IGattService Service { get; set; }
        public string Name { get; }
    }
}
