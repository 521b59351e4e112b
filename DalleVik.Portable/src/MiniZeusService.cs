/*
 * Wraps BluetoothHelper for a vehicle reached over Bluetooth LE. It forwards scanning, connection,
 * passcode, lockout, helmet, speed and geofence operations. It re-raises the helper's events as
 * its own events carrying VehicleEventArgs. The constructor builds the helper from the adapter
 * service and subscribes immediately, so helper events raised after construction reach this class.
 * Firmware-version events only update properties. IsScanning gates
 * ScanForRensarenBleVehicleAndConnect until StopScanningForDevices resets it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BluetoothLE;
using DalleVik.Portable.BluetoothLE;
using DalleVik.Portable.BluetoothLEMiniZeus;
using DalleVik.Portable.Models;
using Splat;

namespace DalleVik.Portable
{
    public class MiniZeusService : IMiniZeusService, IBluetoothLEService, IEnableLogger
    {
        /// <summary>
        /// Kept so IsBluetoothAdapterOff can read the adapter status directly.
        /// </summary>
        private IBLEAdapterService bleAdapterService;

        /// <summary>
        /// StartScanningForDevices empties this collection and then points the property at the
        /// helper's collection. Handlers attached to the earlier instance see only the clear.
        /// </summary>
        public ObservableCollection<IBluetoothLEEnabled> DiscoveredDevices { get; set; } = new ObservableCollection<IBluetoothLEEnabled>();

        public MiniZeusService(IBLEAdapterService bleAdapterService)
        {
            this.bleAdapterService = bleAdapterService;
            BleHelper = new BluetoothHelper(bleAdapterService); 
            SubscribeToEvents();
        }

        public void Initialize()
        {
            BleHelper.WarmUpBLEAdapter();
        }

        private void SubscribeToEvents()
        {
            // Each handler copies only the fields relevant to its event. Other VehicleEventArgs
            // properties keep their defaults, false or null.
            BleHelper.PasscodeCharacteristicDiscovered += (sender, e) =>
            {
                var vehicleData = e as VehicleInfoEventArgs;
                var eventArgs = new VehicleEventArgs
                { 
                    IsPasscodeSet = vehicleData.IsPasscodeSet,
                    IsUnlocked = vehicleData.IsGaugeUnlocked
                };
                OnPasscodeStatusRead(eventArgs);
            };

            BleHelper.ConnectedToVehicle += (sender, e) =>
            {
                var vehicleData = e as VehicleInfoEventArgs;
                var eventArgs = new VehicleEventArgs
                { 
                    IsConnectedToVehicle = vehicleData.IsConnectedToVehicle, 
                    AdvertisedBleDeviceName = vehicleData.AdvertisedBleDeviceName 
                };
                OnConnectedToVehicle(eventArgs);
            };

            // No event is raised for versions. Callers read the three Display properties instead.
            BleHelper.DisplayFirmwareVersionDiscovered += (sender, e) =>
            {
                var vehicleData = e as VehicleInfoEventArgs;
                DisplayHardwareVersion = vehicleData.DisplayHardwareVersion;
                DisplayFirmwareVersion = vehicleData.DisplayFirmwareVersion;
                DisplayBLEFirmwareVersion = vehicleData.DisplayBLEFirmwareVersion;
            };

            BleHelper.HelmetServiceDiscovered += (sender, e) =>
            {
                var vehicleData = e as VehicleInfoEventArgs;
                var eventArgs = new VehicleEventArgs
                {
                    IsVehicleHelmetAware = vehicleData.IsHelmetServiceDiscovered
                };
                OnHelmetServiceDiscovered(eventArgs);
            };
        }

        public event EventHandler PasscodeStatusRead;
        public event EventHandler PasscodeChanged;
        public event EventHandler GaugeUnlocked;
        public event EventHandler ConnectedToVehicle;
        public event EventHandler HelmetServiceDiscovered;

        public BluetoothHelper BleHelper { get; set; }

        public bool IsScanning { get; set; }

        public string DisplayHardwareVersion { get; set; }

        public string DisplayFirmwareVersion { get; set; }

        public string DisplayBLEFirmwareVersion { get; set; }

        public bool VehicleAdvertisesHelmetService { get; set; }

        /// <summary>
        /// IsScanning becomes true only after the helper's scan task completes. The method always
        /// returns true.
        /// </summary>
        public async Task<bool> StartScanningForDevices()
        {
            DiscoveredDevices.Clear();
            await BleHelper.ScanForMiniZeusVehiclesAndReadVINs();
            IsScanning = true;
            DiscoveredDevices = BleHelper.Vehicles;
            return IsScanning;
        }

        public void StopScanningForDevices()
        {
            // Within this class, only this method resets IsScanning. While IsScanning is true,
            // ScanForRensarenBleVehicleAndConnect does nothing.
            BleHelper.StopScanningForRensarenVehicles();
            IsScanning = false;
        }

        public Task ScanForDevice(string bleDeviceIdentifier, Action<IDevice> onDeviceFound = null ) 
        {
            return Task.CompletedTask;
        }

        public Task DisconnectDevice(IBluetoothLEEnabled device)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// A device name takes precedence over the VIN. For example, name "X" with VIN "abc" scans
        /// by "X" only, and name null with VIN "abc" scans by "ABC". IsScanning is set without
        /// awaiting the scan, and it blocks further calls until StopScanningForDevices.
        /// </summary>
        public void ScanForRensarenBleVehicleAndConnect(string deviceName = null, string vin = null)
        {
            if (string.IsNullOrEmpty(deviceName) && string.IsNullOrEmpty(vin))
            {
                throw new ArgumentNullException("Neither deviceName nor VIN was specified - cannot scan for Contoso BLE vehicle.");
            }

            if (!IsScanning)
            {
                if (!string.IsNullOrEmpty(deviceName))
                {
                    BleHelper.ScanForRensarenBleVehicleAndConnect(deviceName, null);
                }
                else
                {
                    BleHelper.ScanForRensarenBleVehicleAndConnect(null, vin.ToUpper());
                }

                IsScanning = true;
            }
        }

        public bool Disconnect()
        {
            return BleHelper.Disconnect();
        }

        public async Task<bool> IsGaugeUnlocked()
        {
            return await BleHelper.IsGaugeUnlocked();
        }

        public async Task<MiniZeusPasscodeResult> CheckPasscode(string passcode)
        {
            // GaugeUnlocked is raised only when the helper reports an unlock. The result is
            // returned either way.
            var response = await BleHelper.CheckPasscode(passcode);

            if (response.IsGaugeUnlocked)
            {
                var eventArgs = new VehicleEventArgs
                {
                    IsUnlocked = true
                };
                OnGaugeUnlocked(eventArgs);
            }
            return response;
        }

        public async Task<bool> IsVehicleMoving()
        {
            return await BleHelper.IsVehicleMoving();
        }

        public async Task<MiniZeusSyncResult> SetPasscode(string newPasscode)
        {
            var setPasscodeResult = await BleHelper.SetPasscode(newPasscode);

            // PasscodeChanged is raised only on success, with IsPasscodeSet true.
            if (setPasscodeResult.WasSuccess)
            {
                var eventArgs = new VehicleEventArgs
                {
                    IsPasscodeSet = true
                };
                OnPasscodeChanged(eventArgs);
            }

            return setPasscodeResult;
        }

        public async Task<MiniZeusSyncResult> SetVehicleLockout(bool requirePasscode, int? restartDelay, string passcode)
        {
            return await BleHelper.SetVehicleLockout(requirePasscode, restartDelay, passcode);
        }

        public async Task<MiniZeusSyncResult> SetHelmetRequired(bool isHelmetRequired, string passcode)
        {
            return await BleHelper.SetHelmetDetection(isHelmetRequired, passcode);
        }

        public async Task<MiniZeusSyncResult> SetHelmetNotDetectedBehavior(HelmetBehaviorsEnum helmetBehavior, string passcode)
        {
            return await BleHelper.SetHelmetNotDetectedBehavior(helmetBehavior, passcode);
        }

        public async Task<MiniZeusSyncResult> SetVehicleMaxSpeed(bool isMaxSpeedSet, int? maxSpeed, string passcode)
        {
            return await BleHelper.SetVehicleMaxSpeed(isMaxSpeedSet, maxSpeed, passcode);
        }

        public async Task<MiniZeusSyncResult> SetGeofence(int geofenceSlotNumber, Geofence geofence, Vehicle vehicle, string passcode)
        {
            return await BleHelper.SetGeofence(geofenceSlotNumber, geofence, vehicle, passcode);
        }

        public async Task<MiniZeusSyncResult> SetSelectedGeofence(SelectedGeofence selectedGeofence, string passcode)
        {
            return await BleHelper.SetSelectedGeofence(selectedGeofence, passcode);
        }

        public async Task<MiniZeusSyncResult> ClearGeofences(string passcode, bool slot1 = false, bool slot2 = false, bool slot3 = false) 
        {
            // Flags map to slot numbers in ascending order. For example, slot1 and slot3 give [1,
            // 3]. With all flags false, an empty array is passed on.
            var slotNumbersToClear = new List<int>();
            if (slot1)
            {
                slotNumbersToClear.Add(1);
            }
            if (slot2)
            {
                slotNumbersToClear.Add(2);
            }
            if (slot3)
            {
                slotNumbersToClear.Add(3);
            }

            return await BleHelper.ClearGeofenceSlots(passcode, slotNumbersToClear.ToArray());
        }

        public void WriteBLEMessagesToOutput(string message)
        {
            BleHelper.WriteBLEMessagesToOutput(message);
        }

        public bool IsBluetoothAdapterOff()
        {
            // Only PoweredOff counts as off. Any other adapter status returns false.
            if (bleAdapterService.BLEAdapter.Status == AdapterStatus.PoweredOff)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The raise methods are virtual so a subclass can intercept events. With no subscribers,
        /// the null-conditional call does nothing.
        /// </summary>
        protected virtual void OnPasscodeStatusRead(EventArgs e)
        {
            PasscodeStatusRead?.Invoke(this, e);
        }

        protected virtual void OnPasscodeChanged(EventArgs e)
        {
            PasscodeChanged?.Invoke(this, e);
        }

        protected virtual void OnGaugeUnlocked(EventArgs e)
        {
            GaugeUnlocked?.Invoke(this, e);
        }

        protected virtual void OnConnectedToVehicle(EventArgs e)
        {
            ConnectedToVehicle?.Invoke(this, e);
        }

        protected virtual void OnHelmetServiceDiscovered(EventArgs e)
        {
            HelmetServiceDiscovered?.Invoke(this, e);
        }

        /// <summary>
        /// Shared by all five events. Each event fills in only its own fields.
        /// </summary>
        public class VehicleEventArgs : EventArgs
        {
            public bool IsPasscodeSet { get; set; }

            public bool IsUnlocked { get; set; }

            public bool IsConnectedToVehicle { get; set; }

            public string AdvertisedBleDeviceName { get; set; }

            public bool IsVehicleHelmetAware { get; set; }
        }

        /// <summary>
        /// The numeric values equal the slot numbers 1 to 3 that ClearGeofences sends, and None is
        /// 0.
        /// </summary>
        public enum SelectedGeofence
        {
            None = 0,
            Geofence1 = 1,
            Geofence2 = 2,
            Geofence3 = 3
        }
    }
}
