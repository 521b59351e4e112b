/*
 * Extends the BLE service with a scan-and-connect that takes an optional device name or VIN,
 * display version strings, events for passcode, unlock, connection and helmet service discovery,
 * and asynchronous settings writes. Every Set method except SetPasscode, and ClearGeofences too,
 * takes the current passcode and returns a MiniZeusSyncResult.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.BluetoothLE;
using DalleVik.Portable.Models;

namespace DalleVik.Portable
{
    public interface IMiniZeusService : IBluetoothLEService
    {
        event EventHandler PasscodeStatusRead;
        event EventHandler PasscodeChanged;
        event EventHandler GaugeUnlocked;
        event EventHandler ConnectedToVehicle;
        event EventHandler HelmetServiceDiscovered;

        string DisplayHardwareVersion { get; set; }
        string DisplayFirmwareVersion { get; set; }
        string DisplayBLEFirmwareVersion { get; set; }
        bool VehicleAdvertisesHelmetService { get; set; }

        void ScanForRensarenBleVehicleAndConnect(string deviceName = null, string vin = null);
        bool Disconnect();

        Task<bool> IsGaugeUnlocked();
        Task<MiniZeusPasscodeResult> CheckPasscode(string passcode);
        Task<bool> IsVehicleMoving();
        bool IsBluetoothAdapterOff();
        /// <summary>
        /// restartDelay is nullable, as is maxSpeed in SetVehicleMaxSpeed.
        /// </summary>
        Task<MiniZeusSyncResult> SetVehicleLockout(bool requirePasscode, int? restartDelay, string passcode);
        Task<MiniZeusSyncResult> SetHelmetRequired(bool isHelmetRequired, string passcode);
        Task<MiniZeusSyncResult> SetHelmetNotDetectedBehavior(HelmetBehaviorsEnum helmetBehavior, string passcode);
        Task<MiniZeusSyncResult> SetVehicleMaxSpeed(bool isMaxSpeedSet, int? maxSpeed, string passcode);
        /// <summary>
        /// Takes a slot number together with the geofence and its vehicle.
        /// </summary>
        Task<MiniZeusSyncResult> SetGeofence(int geofenceSlotNumber, Geofence geofence, Vehicle vehicle, string passcode);
        Task<MiniZeusSyncResult> SetSelectedGeofence(MiniZeusService.SelectedGeofence selectedGeofence, string passcode);
        Task<MiniZeusSyncResult> SetPasscode(string newPasscode);
        /// <summary>
        /// Each slot flag defaults to false, so a call with only a passcode names no slot.
        /// </summary>
        Task<MiniZeusSyncResult> ClearGeofences(string passcode, bool slot1 = false, bool slot2 = false, bool slot3 = false);

        void WriteBLEMessagesToOutput(string message);
    }
}
