/*
 * Implements the vehicle and Bluetooth LE service interfaces without any radio traffic: every call
 * completes at once, with a result read from a public settable property or a constant. A caller
 * drives outcomes by setting IsPasscodeCorrect, TooManyAttempts and WasSetPasscodeSuccess before
 * calling the passcode methods. Scanning calls only flip IsScanning. AddVehiclesToMiniZeusService
 * fills DiscoveredDevices with numbered vehicles.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DalleVik.Portable.BluetoothLE;
using Plugin.BluetoothLE;
using DalleVik.Portable.Models;

namespace DalleVik.Portable
{
    public class FakeMiniZeusService : IMiniZeusService, IBluetoothLEService
    {
        public event EventHandler PasscodeStatusRead;
        public event EventHandler PasscodeChanged;
        public event EventHandler GaugeUnlocked;
        public event EventHandler ConnectedToVehicle;
        public event EventHandler HelmetServiceDiscovered;

        public bool IsScanning { get; set; }
        public bool IsPasscodeCorrect { get; set; }
        public bool TooManyAttempts { get; set; }
        public bool WasSetPasscodeSuccess { get; set; }

        public string DisplayHardwareVersion { get; set; }
        public string DisplayFirmwareVersion { get; set; }
        public string DisplayBLEFirmwareVersion { get; set; }

        public bool VehicleAdvertisesHelmetService { get; set; }
        /// <summary>
        /// ObservableCollection raises CollectionChanged on each Add, so bound lists update per
        /// vehicle as AddVehiclesToMiniZeusService appends.
        /// </summary>
        public ObservableCollection<IBluetoothLEEnabled> DiscoveredDevices { get; set; } = new ObservableCollection<IBluetoothLEEnabled>();
        /// <summary>
        /// Neither CheckPasscode nor SetPasscode reads or writes this value.
        /// </summary>
        public string Passcode { get; set; } = "0123";

        public Task<bool> StartScanningForDevices()
        {
            IsScanning = true;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Only marks scanning as active. No device is found and no connection is made, so
        /// IsScanning stays true until StopScanningForDevices or Connect clears it.
        /// </summary>
        public void ScanForRensarenBleVehicleAndConnect(string deviceName = null, string vin = null)
        {
            IsScanning = true;
        }

        public void StopScanningForDevices()
        {
            IsScanning = false;
        }

        public Task ScanForDevice(string bleDeviceIdentifier, Action<IDevice> onDeviceFound = null)
        {
            return Task.CompletedTask;
        }

        public Task DisconnectDevice(IBluetoothLEEnabled device)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Resolves to true for any id and ends scanning. The zero delay lets the method keep its
        /// async signature with no real wait.
        /// </summary>
        public async Task<bool> Connect(Guid deviceID)
        {
            await Task.Delay(0);
            IsScanning = false;
            return true;
        }

        public bool Disconnect()
        {
            IsScanning = true;
            return false;
        }

        public void Initialize()
        {

        }

        /// <summary>
        /// The passcode argument is ignored. The result is built from IsPasscodeCorrect and
        /// TooManyAttempts, with the third flag always false.
        /// </summary>
        public async Task<MiniZeusPasscodeResult> CheckPasscode(string passcode)
        {
            await Task.Delay(0);
            return new MiniZeusPasscodeResult(IsPasscodeCorrect, TooManyAttempts, false);
        }

        public async Task<bool> IsVehicleMoving()
        {
            await Task.Delay(0);
            return false;
        }

        /// <summary>
        /// Reports WasSetPasscodeSuccess with zero counts and an empty message. The Passcode
        /// property is left unchanged.
        /// </summary>
        public async Task<MiniZeusSyncResult> SetPasscode(string newPasscode)
        {
            await Task.Delay(0);
            return new MiniZeusSyncResult(WasSetPasscodeSuccess, 0, 0, string.Empty);
        }

        /// <summary>
        /// Mirrors IsPasscodeCorrect, so setting that one property decides both the passcode check
        /// and the gauge-unlocked answer.
        /// </summary>
        public Task<bool> IsGaugeUnlocked() => Task.FromResult(IsPasscodeCorrect);

        /// <summary>
        /// Shared by all the setters below, so every one reports success with zero counts, whatever
        /// arguments it receives.
        /// </summary>
        Task<MiniZeusSyncResult> Synced() => Task.FromResult(new MiniZeusSyncResult(true, 0, 0));
        public Task<MiniZeusSyncResult> SetVehicleLockout(bool requirePasscode, int? restartDelay, string passcode) => Synced();
        public Task<MiniZeusSyncResult> SetHelmetRequired(bool isHelmetRequired, string passcode) => Synced();
        public Task<MiniZeusSyncResult> SetHelmetNotDetectedBehavior(HelmetBehaviorsEnum helmetBehavior, string passcode) => Synced();
        public Task<MiniZeusSyncResult> SetVehicleMaxSpeed(bool isMaxSpeedSet, int? maxSpeed, string passcode) => Synced();
        public Task<MiniZeusSyncResult> SetGeofence(int geofenceSlotNumber, Geofence geofence, Vehicle vehicle, string passcode) => Synced();
        public Task<MiniZeusSyncResult> SetSelectedGeofence(MiniZeusService.SelectedGeofence selectedGeofence, string passcode) => Synced();
        public Task<MiniZeusSyncResult> ClearGeofences(string passcode, bool slot1 = false, bool slot2 = false, bool slot3 = false) => Synced();

        /// <summary>
        /// Appends vehicles numbered from 1111. For example, count 3 adds VINs "1111", "1112" and
        /// "1113". A count of zero or less adds nothing. Calling it again repeats the same VINs
        /// rather than continuing the sequence.
        /// </summary>
        public void AddVehiclesToMiniZeusService(int count)
        {
            for (int i = 0; i < count; i++)
            {
                int startingVIN = 1111;
                int vin = startingVIN + i;
                string vinString = vin.ToString();
                Vehicle discoveredVehicle = new Vehicle
                {
                    Vin = vinString
                };
                this.DiscoveredDevices.Add(discoveredVehicle);
            }
        }

        public string GetBLEEnabledB1DisplayTypeFromVIN(string vin)
        {
            return string.Empty;
        }

        public void WriteBLEMessagesToOutput(string message)
        {
        }
        public bool IsBluetoothAdapterOff()
        {
            return false;
        }

        /// <summary>
        /// Copying the delegate to a local first means a handler that unsubscribes on another
        /// thread between the null check and the call cannot cause a NullReferenceException. Each
        /// On method below follows the same pattern and is virtual, so a subclass can change how
        /// its event is raised.
        /// </summary>
        protected virtual void OnPasscodeStatusRead(EventArgs e)
        {
            EventHandler handler = PasscodeStatusRead;
            handler?.Invoke(this, e);
        }

        protected virtual void OnPasscodeChanged(EventArgs e)
        {
            EventHandler handler = PasscodeChanged;
            handler?.Invoke(this, e);
        }

        protected virtual void OnGaugeUnlocked(EventArgs e)
        {
            EventHandler handler = GaugeUnlocked;
            handler?.Invoke(this, e);
        }

        protected virtual void OnConnectedToVehicle(EventArgs e)
        {
            EventHandler handler = ConnectedToVehicle;
            handler?.Invoke(this, e);
        }

        protected virtual void OnHelmetServiceDiscovered(EventArgs e)
        {
            EventHandler handler = HelmetServiceDiscovered;
            handler?.Invoke(this, e);
        }
    }
}
