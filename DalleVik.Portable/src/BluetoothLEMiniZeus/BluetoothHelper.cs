/*
 * Runs a Bluetooth LE session with vehicle gauges. It scans for advertising devices and connects
 * to them, either to list their VINs or to bind to one device by name or VIN. Binding stores the
 * device, discovers its services and characteristics into a per-instance list, and raises events
 * as discovery proceeds. The setters and status queries look characteristics up in that list, so
 * they work only after discovery has delivered the characteristics they need. The setters other
 * than SetPasscode first run a passcode unlock check, then write a value, in most cases wait for
 * the gauge to persist it, and read it back to verify, returning timings and an error text.
 * Geofences are serialized into a fixed 255-byte packet with scaled integer coordinates and a
 * 16-bit checksum.
 */
using System;
using DalleVik.Portable.BluetoothLE;
using DalleVik.Portable.Models;
using Plugin.BluetoothLE;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Reactive.Linq;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Splat;
using System.Collections.ObjectModel;

namespace DalleVik.Portable.BluetoothLEMiniZeus
{
	/// <summary>
	/// Instance state covers the found vehicles, the bound device, the discovered characteristics
	/// and the discovery subscriptions. The scan configuration cache and the characteristic-list
	/// lock are static, so all instances share them.
	/// </summary>
	public class BluetoothHelper : IEnableLogger
    {
        #region Constants and Variables

        /// <summary>
        /// Bytes reserved for the geofence description, bytes 10 through 34 of the packet;
        /// GetGeofenceDescription decodes exactly this many.
        /// </summary>
        private const int GeofenceDescLength = 25;

        /// <summary>
        /// Byte width of one scaled latitude or longitude value; a coordinate pair therefore takes
        /// 8 bytes.
        /// </summary>
        private const int LatAndLongLength = 4;

        /// <summary>
        /// Scale between degrees and the stored integers: 47.123456 degrees becomes 47123456, so
        /// six decimal places survive the conversion to Int32.
        /// </summary>
        private const double CompressionFactor = 1000000;

        // Only 9 Characters are valid for this Packet Type ID string!
        private const string GeofencePacketTypeID = "$geofence";

        /// <summary>
        /// Device-name text placed in the scan configuration's SearchDeviceNames, next to the
        /// service UUID filters.
        /// </summary>
        private const string RensarenVehiclePrefix = "Rensaren ATV";

        /// <summary>
        /// Byte offsets into the 255-byte geofence packet built by PackGeofencePacket and read back
        /// by the two decoders at the end of the class; coordinate pairs start at 46 and take 8
        /// bytes per point, followed by the 2-byte checksum.
        /// </summary>
        private enum GeoFenceIndices
        {
            PacketTypeID = 0,  // Byte 0
            PacketLength = 9,
            GeofenceDesc = 10, // Byte 10
            InsideSpeed = 35,  // Byte 35
            OutsideSpeed = 36, // Byte 36
            WarningTime = 37,  // Byte 37
            GeofenceEnabled = 38,  // Byte 38
            Reserved = 39, // Bytes 39-44
            GeofencePoints = 45, // Byte 45
            LatLongPairs = 46  // Byte 46
        };

        // PasscodeStatus auth results, starts here
        private static byte[] passcodeStatusIncorrectPasscode = new byte[] { 0, 0, 0, 0 };

        private static byte[] passcodeStatusTooManyIncorrectAttempts = new byte[] { 1, 0, 0, 0 };

        private static byte[] passcodeStatusNoPasscodeSet = new byte[] { 255, 255, 255, 255 };
        // end PasscodeStatus auth results

        private static object serviceCharacteristicsLock = new Object();

        /// <summary>
        /// The device bound after a name or VIN match; discovery and the status subscription are
        /// tied to it, and Disconnect clears it after a successful disconnect.
        /// </summary>
        private IDevice connectedDevice;

        /// <summary>
        /// Subscription returned by DiscoverServices on the bound device; Disconnect disposes it,
        /// and on Android it is also disposed after the version strings are read and before a
        /// VIN-matched discovery starts.
        /// </summary>
        private IDisposable serviceDiscoveredSubscription;

        /// <summary>
        /// Reassigned for each matching service during discovery, so it refers to the
        /// characteristic subscription of the most recently matched service.
        /// </summary>
        private IDisposable characteristicDiscoveredSubscription;

        /// <summary>
        /// Adapter wrapper injected by the constructor; status checks, scan start and scan stop all
        /// go through it.
        /// </summary>
        private IBLEAdapterService bleAdapterService;

        /// <summary>
        /// Built once by the scan-config method below and reused for every scan start and stop,
        /// across all instances.
        /// </summary>
        private static BLEScanConfig scanConfig;
        #endregion

        #region Event Handlers

        /// <summary>
        /// Raised once the passcode characteristic is found; the VehicleInfoEventArgs carries
        /// IsPasscodeSet and IsGaugeUnlocked, so handlers must cast the EventArgs to read them.
        /// </summary>
        public event EventHandler PasscodeCharacteristicDiscovered;

        /// <summary>
        /// Raised for every connection status change, including the direct call right after a
        /// match; args report IsConnectedToVehicle and, when connected, the device name.
        /// </summary>
        public event EventHandler ConnectedToVehicle;

        /// <summary>
        /// Raised after the firmware, hardware and BLE firmware version strings are read, with all
        /// three in the event args.
        /// </summary>
        public event EventHandler DisplayFirmwareVersionDiscovered;

        /// <summary>
        /// Raised when the helmet service UUID shows up during discovery on the bound device.
        /// </summary>
        public event EventHandler HelmetServiceDiscovered;
        #endregion

        #region Constructor(s)

        /// <summary>
        /// Both collections start empty; the adapter is not initialized here, which
        /// WarmUpBLEAdapter does when called.
        /// </summary>
        public BluetoothHelper(IBLEAdapterService bleAdapterService)
        {
            this.bleAdapterService = bleAdapterService;

            Vehicles = new ObservableCollection<IBluetoothLEEnabled>();

            ServiceCharacteristics = new List<CharacteristicInfo>();
        }
        #endregion

        #region Properties

        public static string Ranger150VehicleModelGroup => "YTH RGR 150";
        public static string RZR200VehicleModelGroup => "YTH RZR";

        /// <summary>
        /// Case-sensitive substring test against the two youth group names: "YTH RZR 200" contains
        /// "YTH RZR" and returns true, while null, empty or whitespace input returns false without
        /// searching.
        /// </summary>
        public static bool IsYouthVehicleModelGroup(string vehicleModelGroup)
        {
            if (!string.IsNullOrWhiteSpace(vehicleModelGroup))
            {
                if (vehicleModelGroup.Contains(Ranger150VehicleModelGroup) || vehicleModelGroup.Contains(RZR200VehicleModelGroup))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Filled by the VIN-listing scan, one entry per device found, with the VIN or a
        /// placeholder text in Vin; both scan methods clear it before scanning.
        /// </summary>
        public ObservableCollection<IBluetoothLEEnabled> Vehicles { get; set; }

        /// <summary>
        /// Characteristics gathered during discovery, kept at one entry per UUID;
        /// GetCharacteristicByUUID reads it and the discovery callbacks update it under the static
        /// lock.
        /// </summary>
        private List<CharacteristicInfo> ServiceCharacteristics { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Delegates to the adapter service so the adapter can be prepared before the first scan.
        /// </summary>
        public void WarmUpBLEAdapter()
        {
            bleAdapterService.InitializeBluetoothAdapter();
        }

        /// <summary>
        /// Lists nearby vehicles. Each advertising device is connected briefly to read its VIN and
        /// detect the helmet service, then added to Vehicles as a Vehicle. The task completes when
        /// the adapter's StartScan task does.
        /// </summary>
        public async Task ScanForMiniZeusVehiclesAndReadVINs()
        {
            // Returns without clearing Vehicles when the adapter is Unknown or PoweredOff; unlike
            // the connect scan, an Unauthorized status does not stop this method.
            var adapterStatus = bleAdapterService.BLEAdapter.Status;
            if (adapterStatus == AdapterStatus.Unknown || adapterStatus == AdapterStatus.PoweredOff)
            {
                return;
            }

            this.Vehicles.Clear();

            var scanConfig = CreateRensarenServiceScanConfig();

            await bleAdapterService.StartScan(
                scanConfig,
                async (device) =>
                {
                    // Connects, reads and disconnects; the VIN may be a placeholder such as
                    // "UNABLE TO CONNECT TO <name>" when the connection or read failed.
                    var (vin, advertisesHelmetService) = await ConnectToVehicleAndReadVINAndServices(device);
                    // The analytics event is recorded only for vehicles whose helmet service was
                    // seen.
                    if (advertisesHelmetService) App.Localytics.TagEvent(AnalyticsEventTags.AddVehiclePage.YouthVehicleAddedViaBLEWithHelmetFeatures);
                    var properties = new VehicleIntegrationProperties { IsHelmetAware = advertisesHelmetService };
                    Vehicle vehicle = new Vehicle { AdvertisedBleDeviceName = device.Name, Vin = vin, VehicleIntegrationProperties = properties };
                    this.Vehicles.Add(vehicle);
                });
        }

        /// <summary>
        /// Starts a scan that binds to a single device: by name when deviceName is given, otherwise
        /// by reading each device's VIN and comparing it to vin. The method returns once scanning
        /// starts, and the match is handled in the callback.
        /// </summary>
        public void ScanForRensarenBleVehicleAndConnect(string deviceName = null, string vin = null)
        {
            var adapterStatus = bleAdapterService.BLEAdapter.Status;
            // An Unauthorized, Unknown or PoweredOff adapter stops here, before any state is
            // cleared.
            if (adapterStatus == AdapterStatus.Unauthorized || adapterStatus == AdapterStatus.Unknown || adapterStatus == AdapterStatus.PoweredOff)
            {
                return;
            }

            this.Vehicles.Clear();

            // Clearing here keeps characteristics from a previous device from satisfying lookups
            // for the next one.
            this.ServiceCharacteristics.Clear();

            var scanConfig = CreateRensarenServiceScanConfig();

            // An async lambda stored as an Action runs as async void, so nothing it throws would
            // reach a caller; the try/catch inside logs such errors instead.
            Action<IDevice> deviceFoundAction = async (device) =>
            {
                if (device == null)
                {
                    this.Log().Warn("device was null");
                    return;
                }

                try
                {
                    // deviceName takes precedence: when both arguments are set, vin is ignored.
                    if (deviceName != null)
                    {
                        await HandleActionOnNextForDeviceName(device, deviceName);
                    }
                    else
                    {
                        await HandleActionOnNextForVIN(device, vin);
                    }
                }
                catch (Exception ex)
                {
                    this.Log().Error(ex, $"Fatal error in BLE Handle Action");
                }
            };

            // Do NOT await this starting of the BLE scanning operation!
            bleAdapterService.StartScan(scanConfig, deviceFoundAction);
        }

        /// <summary>
        /// Passes the same cached config object that was used to start scanning.
        /// </summary>
        public void StopScanningForRensarenVehicles()
        {
            var scanConfig = CreateRensarenServiceScanConfig();
            bleAdapterService.StopScan(scanConfig);
        }

        /// <summary>
        /// Returns true when no device is bound, or when the device reports Disconnecting or
        /// Disconnected after cancellation, and false otherwise. Exceptions from CancelConnection
        /// and from disposing the subscriptions are swallowed.
        /// </summary>
        public bool Disconnect()
        {
            if (connectedDevice != null)
            {
                try
                {
                    this.connectedDevice.CancelConnection();
                }
                catch
                {
                }

                // The status is checked right after CancelConnection, so a device still reporting
                // Connected yields false and stays bound.
                if (this.connectedDevice.Status == ConnectionStatus.Disconnecting || this.connectedDevice.Status == ConnectionStatus.Disconnected)
                {
                    try
                    {
                        serviceDiscoveredSubscription.Dispose();
                        characteristicDiscoveredSubscription.Dispose();
                        this.connectedDevice = null;
                        WriteBLEMessagesToOutput("Connection Canceled, connectedDevice is null, & subscriptions disposed");
                    }
                    catch
                    {
                        WriteBLEMessagesToOutput("Connection Canceled, but exception thrown when disposing of subscriptions");
                    }

                    return true;
                }
                else
                {
                    WriteBLEMessagesToOutput("FAILED TO DISCONNECT from device: " + this.connectedDevice.Name);
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Writes a new passcode as UTF-8 and reads it back; success means the gauge returned
        /// exactly the written bytes. It refuses on Locked or TooManyAttempts, so it proceeds only
        /// when the gauge is unlocked or has no passcode set.
        /// </summary>
        public async Task<MiniZeusSyncResult> SetPasscode(string passcode)
        {
            var passcodeCharInfo = GetCharacteristicByUUID("2205AB30-8D87-4734-A112-9AE485AF4571");
            var previousGaugePasscodeLockStatus = await CheckGaugeLockStatus(passcodeCharInfo.Characteristic);
            if (previousGaugePasscodeLockStatus == MiniZeusPasscodeStatus.Locked || previousGaugePasscodeLockStatus == MiniZeusPasscodeStatus.TooManyAttempts)
            {
                return new MiniZeusSyncResult(false, 0L, 0L, "Cannot set passcode. Gauge is not unlocked");
            }

            var dataToWrite = Encoding.UTF8.GetBytes(passcode);

            var writeTimer = new Stopwatch();
            writeTimer.Start();

            await passcodeCharInfo.Characteristic.Write(dataToWrite);

            writeTimer.Stop();

            var readTimer = new Stopwatch();
            readTimer.Start();

            // Unlike the other setters, there is no NVRAM wait between this write and the
            // read-back.
            var passcodeFromGauge = await passcodeCharInfo.Characteristic.Read();

            readTimer.Stop();

            return new MiniZeusSyncResult(
                ByteArrayCompare(dataToWrite, passcodeFromGauge.Data),
                writeTimer.ElapsedMilliseconds,
                readTimer.ElapsedMilliseconds,
                "");
        }

        /// <summary>
        /// Unlocks with the passcode if needed, then writes one flags byte and verifies it after
        /// the NVRAM wait.
        /// </summary>
        public async Task<MiniZeusSyncResult> SetVehicleLockout(bool requirePasscode, int? restartDelay, string passcode)
        {
            var unlockResult = await AttemptUnlockGauge(passcode);
            if (!unlockResult.WasSuccess)
            {
                return unlockResult;
            }

            var passcodeCharInfo = GetCharacteristicByUUID("72363A5F-BFA3-40F9-9499-A647E17D4D34");

            byte vehicleLockoutFlags = 0;

            if (requirePasscode)
            {
                // Bit 0 carries the passcode requirement.
                vehicleLockoutFlags = 0 | 1 << 0;
            }

            int maxDelayValue = vehicleLockoutFlags;

            if (restartDelay != null)
            {
                // The restart delay occupies the bits above bit 0: requirePasscode true with delay
                // 3 gives 1 | 6 = 7, and requirePasscode false with delay 3 gives 6.
                maxDelayValue = vehicleLockoutFlags | restartDelay.Value << 1;
            }

            // The cast keeps only the low 8 bits, so a delay above 127 loses its top bits before
            // the write.
            var dataToWrite = new byte[1] { (byte)maxDelayValue };

            var writeTimer = new Stopwatch();
            writeTimer.Start();

            await passcodeCharInfo.Characteristic.Write(dataToWrite);

            writeTimer.Stop();

            // The wait before the read-back gives the gauge time to store the value; see the
            // helper's own comment.
            await WaitForB1GaugeToStoreValuesToNVRAM();

            var readTimer = new Stopwatch();
            readTimer.Start();

            var resultDataFromGauge = await passcodeCharInfo.Characteristic.Read();

            readTimer.Stop();

            return new MiniZeusSyncResult(
                ByteArrayCompare(dataToWrite, resultDataFromGauge.Data),
                writeTimer.ElapsedMilliseconds,
                readTimer.ElapsedMilliseconds,
                "");
        }

        /// <summary>
        /// Writes 1 to enable helmet detection or 0 to disable it, after an unlock check, through
        /// the shared write-wait-read helper.
        /// </summary>
        public async Task<MiniZeusSyncResult> SetHelmetDetection(bool isHelmetDetectionEnabled, string passcode)
        {
            var unlockResult = await AttemptUnlockGauge(passcode);
            if (!unlockResult.WasSuccess)
            {
                return unlockResult;
            }

            var characteristicInfo = GetCharacteristicByUUID("B80007B3-3107-49FB-90AF-379FD8E5CDD6");

            // A new byte array is all zeros, which is the disabled value.
            var bytesToWrite = new byte[1];

            if (isHelmetDetectionEnabled)
            {
                bytesToWrite = new byte[1] { 1 };
            }

            var (wroteValueCorrectly, writeTimer, readTimer) = await WriteValueToCharacteristicAndVerify(characteristicInfo, bytesToWrite);

            var error = string.Empty;

            if (!wroteValueCorrectly)
            {
                error = "read value did not match written value.";
            }

            return new MiniZeusSyncResult(
                wroteValueCorrectly,
                writeTimer.ElapsedMilliseconds,
                readTimer.ElapsedMilliseconds,
                error
            );
        }

        /// <summary>
        /// Writes the enum's numeric value as a single byte, so only values from 0 to 255 survive
        /// the cast.
        /// </summary>
        public async Task<MiniZeusSyncResult> SetHelmetNotDetectedBehavior(HelmetBehaviorsEnum helmetBehavior, string passcode)
        {
            var unlockResult = await AttemptUnlockGauge(passcode);
            if (!unlockResult.WasSuccess)
            {
                return unlockResult;
            }

            var characteristicInfo = GetCharacteristicByUUID("CE4E6ED8-EA16-411E-B37F-98F1599E9B41");

            var bytesToWrite = new byte[1] { (byte)helmetBehavior };

            var (wroteValueCorrectly, writeTimer, readTimer) = await WriteValueToCharacteristicAndVerify(characteristicInfo, bytesToWrite);

            var error = string.Empty;

            if (!wroteValueCorrectly)
            {
                error = "read value did not match written value.";
            }

            return new MiniZeusSyncResult(
                wroteValueCorrectly,
                writeTimer.ElapsedMilliseconds,
                readTimer.ElapsedMilliseconds,
                error
            );
        }

        /// <summary>
        /// Writes the speed limit as one byte, or 0 when no limit is set; when isMaxSpeedSet is
        /// true, maxSpeed must have a value or .Value throws.
        /// </summary>
        public async Task<MiniZeusSyncResult> SetVehicleMaxSpeed(bool isMaxSpeedSet, int? maxSpeed, string passcode)
        {
            var unlockResult = await AttemptUnlockGauge(passcode);
            if (!unlockResult.WasSuccess)
            {
                return unlockResult;
            }

            var characteristicInfo = GetCharacteristicByUUID("658C6566-5E34-4395-B3FF-D1E87C1326A0");

            var bytesToWrite = new byte[1];

            if (isMaxSpeedSet)
            {
                // The byte cast keeps the low 8 bits: 40 writes 40, while 300 would write 44.
                bytesToWrite = new byte[1] { (byte)maxSpeed.Value };
            }

            var writeTimer = new Stopwatch();
            writeTimer.Start();

            await characteristicInfo.Characteristic.Write(bytesToWrite);

            writeTimer.Stop();

            // The same write, wait and verify sequence as WriteValueToCharacteristicAndVerify,
            // written out inline.
            await WaitForB1GaugeToStoreValuesToNVRAM();

            var readTimer = new Stopwatch();
            readTimer.Start();

            var resultDataFromGauge = await characteristicInfo.Characteristic.Read();

            readTimer.Stop();

            var wroteMaxSpeedCorrectly = ByteArrayCompare(bytesToWrite, resultDataFromGauge.Data);

            var error = string.Empty;

            if (!wroteMaxSpeedCorrectly)
            {
                error = "read value did not match written value.";
            }

            return new MiniZeusSyncResult(
                wroteMaxSpeedCorrectly,
                writeTimer.ElapsedMilliseconds,
                readTimer.ElapsedMilliseconds,
                error);
        }

        // Write your geofence description to the gauge's geofence info characteristics
        public async Task<MiniZeusSyncResult> SetGeofence(int geofenceSlotNumber, Geofence geofence, Vehicle vehicle, string passcode)
        {
            // A failed unlock result is returned as-is, with its message, before the slot or the
            // packet is touched.
            var unlockResult = await AttemptUnlockGauge(passcode);
            if (!unlockResult.WasSuccess)
            {
                return unlockResult;
            }

            var characteristicUUID = string.Empty;
            // Slots 1 to 3 select one of three characteristics; any other number leaves the UUID
            // empty, and the lookup below then throws because no characteristic matches.
            switch (geofenceSlotNumber)
            {
                case 1:
                    characteristicUUID = "19663515-C671-4DF9-A7B5-4C3A7E292AE5";
                    break;
                case 2:
                    characteristicUUID = "3AC1F084-1FFE-4499-8D29-B3E5F660B691";
                    break;
                case 3:
                    characteristicUUID = "45F563A5-A88E-4834-831C-B10338D7E83A";
                    break;
            }

            //"Select the corresponding characteristic of the target geofence you wish to write."
            var characteristicInfo = GetCharacteristicByUUID(characteristicUUID);

            // The vehicle must hold YouthGeofenceData whose GeofenceId equals the geofence Guid;
            // First throws when none does.
            YouthGeofenceData data = vehicle.VehicleIntegrationProperties.YouthGeofenceData.First(ygd => ygd.GeofenceId == geofence.Guid);
            var insideSpeed = data.MaxSpeedInside;
            var outsideSpeed = data.MaxSpeedOutside;

            // Both speeds pass through the unit conversion before packing; see ConvertToMPH.
            insideSpeed = ConvertToMPH(insideSpeed);
            outsideSpeed = ConvertToMPH(outsideSpeed);

            // The packet is always 255 bytes, with unused bytes left as zero.
            var geofencePacketAsBytes = PackGeofencePacket(geofence.Name, geofence.Points.ToArray(), insideSpeed, outsideSpeed);

            var writeTimer = Stopwatch.StartNew();
            try
            {
                await characteristicInfo.Characteristic.Write(geofencePacketAsBytes);
            }
            catch 
            {
                // A failed write returns failure with the elapsed write time and no read; the
                // finally block stops the timer afterwards.
                return new MiniZeusSyncResult(
                wasSuccess: false,
                writeTimeInMs: writeTimer.ElapsedMilliseconds,
                readTimeInMs: 0L,
                errorMessage: "");
            }
            finally
            {
                writeTimer.Stop();
            }

            // No need to wait for the gauge/ECUs to store stuff to NVRAM on write, as we did for Max Speed 

            var readTimer = Stopwatch.StartNew();
            // The gauge must return at least as many bytes as were written; a shorter read makes
            // the indexing in the loop below throw.
            var resultDataFromGauge = await characteristicInfo.Characteristic.Read();
            readTimer.Stop();

            var wroteGeofencePacketCorrectly = true;
            var errorBytes = string.Empty;
            // All 255 bytes are compared, including the zero padding after the checksum, and each
            // mismatching index is appended to the error text, for example "9 70 ".
            for (int i = 0; i < geofencePacketAsBytes.Length; i++)
            {
                if (resultDataFromGauge.Data[i] != geofencePacketAsBytes[i])
                {
                    wroteGeofencePacketCorrectly = false;
                    errorBytes += i.ToString() + " ";
                }
            }

            return new MiniZeusSyncResult(
                wasSuccess: wroteGeofencePacketCorrectly,
                writeTimeInMs: writeTimer.ElapsedMilliseconds,
                readTimeInMs: readTimer.ElapsedMilliseconds,
                errorMessage: errorBytes);
        }

        /// <summary>
        /// Writes the enum value as a single byte after an unlock check, and verifies it after the
        /// NVRAM wait.
        /// </summary>
        public async Task<MiniZeusSyncResult> SetSelectedGeofence(MiniZeusService.SelectedGeofence selectedGeofence, string passcode)
        {
            var unlockResult = await AttemptUnlockGauge(passcode);
            if (!unlockResult.WasSuccess)
            {
                return unlockResult;
            }

            var characteristicInfo = GetCharacteristicByUUID("924BDEEB-61B1-4E0A-9DB9-CFE02B88B3F6");

            var bytesToWrite = new byte[1] { (byte)selectedGeofence };

            var writeTimer = new Stopwatch();
            writeTimer.Start();

            await characteristicInfo.Characteristic.Write(bytesToWrite);

            writeTimer.Stop();

            await WaitForB1GaugeToStoreValuesToNVRAM();

            var readTimer = new Stopwatch();
            readTimer.Start();

            var resultDataFromGauge = await characteristicInfo.Characteristic.Read();

            readTimer.Stop();

            var wroteMaxSpeedCorrectly = ByteArrayCompare(bytesToWrite, resultDataFromGauge.Data);

            var errorMessage = string.Empty;

            if (!wroteMaxSpeedCorrectly)
            {
                errorMessage = "read value did not match written value.";
            }

            return new MiniZeusSyncResult(
                wroteMaxSpeedCorrectly,
                writeTimer.ElapsedMilliseconds,
                readTimer.ElapsedMilliseconds,
                errorMessage);
        }

        /// <summary>
        /// Overwrites each listed slot with a placeholder geofence. Slots are written one after
        /// another, each with its own unlock check, and the results are merged into one.
        /// </summary>
        public async Task<MiniZeusSyncResult> ClearGeofenceSlots(string passcode, params int[] geofenceSlotNumbers)
        {
            // The placeholder needs a Guid so that SetGeofence can find the matching speed data
            // built below.
            var emptyGeofence = new Geofence();
            emptyGeofence.Name = "empty";
            emptyGeofence.Guid = Guid.NewGuid();

            var ygd = new YouthGeofenceData
            {
                GeofenceId = emptyGeofence.Guid,
                IsActive = false,
                MaxSpeedInside = 0,
                MaxSpeedOutside = 0
            };

            // A throwaway vehicle holding only the placeholder's speed data satisfies
            // SetGeofence's lookup without touching any real vehicle.
            var vehicleIntegrationProps = new VehicleIntegrationProperties();
            vehicleIntegrationProps.YouthGeofenceData.Add(ygd);

            var vehicle = new Vehicle();
            vehicle.VehicleIntegrationProperties = vehicleIntegrationProps;

            var results = new List<MiniZeusSyncResult>();

            foreach (var slotNumber in geofenceSlotNumbers)
            {
                var result = await SetGeofence(slotNumber, emptyGeofence, vehicle, passcode);
                results.Add(new MiniZeusSyncResult(
                    result.WasSuccess,
                    result.WriteTimeInMs,
                    result.ReadTimeInMs,
                    result.ErrorMessage
                ));
            }

            // With no slot numbers, the combined result is success with zero times and no error.
            return CombineMiniZeusSyncResults(results);
        }

        /// <summary>
        /// True for any read that is not the four-255 pattern, so Locked, TooManyAttempts and
        /// Unlocked reads all count as set.
        /// </summary>
        public async Task<bool> HasPasscodeBeenSet()
        {
            var characteristicInfo = GetCharacteristicByUUID("2205AB30-8D87-4734-A112-9AE485AF4571");
            var readData = await characteristicInfo.Characteristic.Read();

            bool passcodeIsSet;

            if (ByteArrayCompare(readData.Data, passcodeStatusNoPasscodeSet))
            {
                passcodeIsSet = false;
            }
            else
            {
                passcodeIsSet = true;
            }

            return passcodeIsSet;
        }

        /// <summary>
        /// True only when the read matches none of the three known patterns, so a gauge with no
        /// passcode set reports false.
        /// </summary>
        public async Task<bool> IsGaugeUnlocked()
        {
            var characteristicInfo = GetCharacteristicByUUID("2205AB30-8D87-4734-A112-9AE485AF4571");
            return await CheckGaugeLockStatus(characteristicInfo.Characteristic) == MiniZeusPasscodeStatus.Unlocked;
        }

        /// <summary>
        /// Returns three flags by position. When Locked, the first is the unlock outcome and the
        /// other two are false. TooManyAttempts sets only the second, and Unlocked or NoPasscodeSet
        /// sets only the third.
        /// </summary>
        public async Task<MiniZeusPasscodeResult> CheckPasscode(string passcode)
        {
            var passcodeCharInfo = GetCharacteristicByUUID("2205AB30-8D87-4734-A112-9AE485AF4571");
            var lockStatus = await CheckGaugeLockStatus(passcodeCharInfo.Characteristic);
            if (lockStatus == MiniZeusPasscodeStatus.Locked)
            {
                var isUnlocked = await UnlockGauge(passcodeCharInfo.Characteristic, passcode);
                return new MiniZeusPasscodeResult(isUnlocked, false, false);
            }
            else if (lockStatus == MiniZeusPasscodeStatus.TooManyAttempts)
            {
                return new MiniZeusPasscodeResult(false, true, false);
            }
            else
            {
                return new MiniZeusPasscodeResult(false, false, true);
            }
        }

        /// <summary>
        /// Reads a 16-bit value from the characteristic and reports movement when the scaled value
        /// is positive.
        /// </summary>
        public async Task<bool> IsVehicleMoving()
        {
            var wheelspeed = GetCharacteristicByUUID("CD3B396A-7C6F-4C3C-9339-A9AED39FB961");

            var speed_read = await wheelspeed.Characteristic.Read();

            // The Int16 read with BitConverter is divided by 256 using integer division: raw 300
            // gives 1 and counts as moving, raw 255 gives 0, and negative values never count.
            var current_speed_kph = BitConverter.ToInt16(speed_read.Data, 0) / 256;

            WriteBLEMessagesToOutput($"Wheel speed read: {current_speed_kph} kph");

            if (current_speed_kph > 0)
            {
                return true;
            }

            return false;
        }

        public void WriteBLEMessagesToOutput(string message)
        {
        }

        /// <summary>
        /// Copies the delegate to a local before the null check, so a handler removed on another
        /// thread between the check and the call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnPasscodeCharacteristicDiscovered(EventArgs e)
        {
            EventHandler handler = PasscodeCharacteristicDiscovered;
            handler?.Invoke(this, e);
        }

        protected virtual void OnConnectedToVehicle(EventArgs e)
        {
            EventHandler handler = ConnectedToVehicle;
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Handlers run first. On Android both discovery subscriptions are then disposed, so
        /// nothing more arrives through them after the version strings are read.
        /// </summary>
        protected virtual void OnDisplayFirmwareVersionDiscovered(EventArgs e)
        {
            EventHandler handler = DisplayFirmwareVersionDiscovered;
            handler?.Invoke(this, e);

            // Experiment, only for Android platform, skip if platform is iOS
            if (Xamarin.Forms.Device.RuntimePlatform == "Android")
            {
                WriteBLEMessagesToOutput("Prepare to dispose service & characteristic discovery subscriptions");
                serviceDiscoveredSubscription.Dispose();
                characteristicDiscoveredSubscription.Dispose();
                WriteBLEMessagesToOutput("Service & characteristic discovery subscriptions disposed");
            }
        }

        protected virtual void OnHelmetServiceDiscovered(EventArgs e)
        {
            EventHandler handler = HelmetServiceDiscovered;
            handler?.Invoke(this, e);
        }
        #endregion
    
        #region Private methods

        /// <summary>
        /// Returns a new array of the given length, copied from startIndex; Buffer.BlockCopy throws
        /// when the range runs past the source.
        /// </summary>
        private static byte[] GetBytes(byte[] sourceArray, int startIndex, int length)
        {
            byte[] returnArray = new byte[length];
            Buffer.BlockCopy(sourceArray, startIndex, returnArray, 0, length);
            return returnArray;
        }

        /// <summary>
        /// Writes, waits for NVRAM, reads back and compares; the wait sits outside both
        /// stopwatches, which are returned so callers can report times in milliseconds.
        /// </summary>
        private async Task<(bool wroteValueCorrectly, Stopwatch writeTimer, Stopwatch readTimer)> WriteValueToCharacteristicAndVerify(CharacteristicInfo charInfo, byte[] valueToWrite)
        {
            System.Diagnostics.Stopwatch writeTimer = new Stopwatch();
            writeTimer.Start();

            await charInfo.Characteristic.Write(valueToWrite);

            writeTimer.Stop();
            await WaitForB1GaugeToStoreValuesToNVRAM();

            System.Diagnostics.Stopwatch readTimer = new Stopwatch();
            readTimer.Start();

            var valueFromGauge = await charInfo.Characteristic.Read();

            readTimer.Stop();

            var byteArrayEqual = ByteArrayCompare(valueToWrite, valueFromGauge.Data);

            return (byteArrayEqual, writeTimer, readTimer);
        }

        /// <summary>
        /// Compares two byte arrays.
        /// </summary>
        /// <param name = "array1">The first byte array to compare</param>
        /// <param name = "array2">The second byte array to compare</param>
        /// <returns>True if the arrays are equal; otherwise, false.</returns>
        private static bool ByteArrayCompare(byte[] array1, byte[] array2)
        {
            // Arrays are equal when they have the same length and the same bytes in order; two
            // nulls compare equal and a single null does not.
            return System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(array1, array2);
        }

        /// <summary>
        /// PackGeofencePacket packs our geofence points/lat & long pairs into bytes.
        /// </summary>
        private byte[] PackGeofencePacket(string geofenceDesc, GeoCoordinate[] geofencePoints, int insideSpeed, int outsideSpeed)
        {
            // Starts at 46, the fixed header size, and grows by 8 per point, so it ends as the
            // checksum's offset.
            var sizeOfNonLatAndLongBytes = (int)GeoFenceIndices.LatLongPairs; // The latitude & longitude pairs begin here
            var geofencePacket = new byte[255];

            // The 9-character ID fills bytes 0 to 8, right before the length byte at 9.
            Encoding.UTF8.GetBytes(GeofencePacketTypeID).CopyTo(geofencePacket, 0);

            // Description bytes start at 10; the layout gives them 25 bytes, up to byte 34.
            Encoding.UTF8.GetBytes(geofenceDesc).CopyTo(geofencePacket, (int)GeoFenceIndices.GeofenceDesc);

            // Each speed is copied as a 4-byte Int32, so later copies overwrite the upper bytes of
            // earlier ones. On a little-endian device with speeds below 256, byte 35 ends as the
            // inside speed, byte 36 as the outside speed, bytes 37 and 39 as zero and byte 38 as 1
            // from the enabled flag.
            BitConverter.GetBytes(insideSpeed).CopyTo(geofencePacket, (int)GeoFenceIndices.InsideSpeed);

            BitConverter.GetBytes(outsideSpeed).CopyTo(geofencePacket, (int)GeoFenceIndices.OutsideSpeed);

            BitConverter.GetBytes(true).CopyTo(geofencePacket, (int)GeoFenceIndices.GeofenceEnabled);

            // The point count is cast to a byte.
            geofencePacket[(int)GeoFenceIndices.GeofencePoints] = (byte)geofencePoints.Count();

            var startingIndexForlatAndLongPair = (int)GeoFenceIndices.LatLongPairs;
            foreach (var geofenceCoordinate in geofencePoints)
            {
                // Convert.ToInt32 rounds rather than truncates, so 12.3456789 degrees becomes
                // 12345679.
                int latitude = Convert.ToInt32(geofenceCoordinate.Latitude * CompressionFactor);
                int longitude = Convert.ToInt32(geofenceCoordinate.Longitude * CompressionFactor);

                var latBytes = BitConverter.GetBytes(latitude);
                var longBytes = BitConverter.GetBytes(longitude);

                // The reversal keeps coordinates little-endian in the packet whatever the platform
                // byte order; the speed and checksum bytes get no such reversal.
                if (!BitConverter.IsLittleEndian)
                {
                    Array.Reverse(latBytes);
                    Array.Reverse(longBytes);
                }

                latBytes.CopyTo(geofencePacket, startingIndexForlatAndLongPair);

                startingIndexForlatAndLongPair += latBytes.Length;

                longBytes.CopyTo(geofencePacket, startingIndexForlatAndLongPair);

                startingIndexForlatAndLongPair += longBytes.Length;

                // Each point adds 8, so with 3 points this reaches 46 + 24 = 70.
                sizeOfNonLatAndLongBytes += latBytes.Length + longBytes.Length;
            }

            // The length counts header, points and checksum, so 3 points give 70 + 2 = 72. At most
            // 25 points fit: with a 26th, the checksum would start at 254 with no room for its
            // second byte, and the copy throws.
            byte geofencePacketLength = (byte)(sizeOfNonLatAndLongBytes + 2); // Two extra bytes for the checksum

            geofencePacket[(int)GeoFenceIndices.PacketLength] = geofencePacketLength;

            // The sum covers all 255 bytes, including the length byte just set, while the checksum
            // bytes are still zero; it wraps modulo 65536.
            ushort sumOfBytes = 0;
            foreach (byte b in geofencePacket)
            {
                sumOfBytes += b;
            }

            // Two's complement of the sum of bytes
            sumOfBytes = (ushort)(1 + ~sumOfBytes);
            // A byte sum of 0x1234 gives the checksum 0xEDCC, and 0x1234 + 0xEDCC wraps to zero.
            // On a little-endian platform it is stored right after the last point as 0xCC then
            // 0xED.
            var sumOfBytesAsByteArray = BitConverter.GetBytes(sumOfBytes);

            sumOfBytesAsByteArray.CopyTo(geofencePacket, sizeOfNonLatAndLongBytes);

            WriteBLEMessagesToOutput("Geofence Packet: " + ByteArrayToString(geofencePacket));

            return geofencePacket;
        }

        /// <summary>
        /// Builds the scan filter on first use and caches it in the static field; later calls, from
        /// any instance, return the same object.
        /// </summary>
        private BLEScanConfig CreateRensarenServiceScanConfig()
        {
            var scanConfig = BluetoothHelper.scanConfig;

            if (scanConfig == null)
            {
                scanConfig = new BLEScanConfig();
                scanConfig.ServiceUuids = new List<Guid>()
                {
                    Guid.Parse("DBAFE810-03ED-4625-AEA4-2E901CD3DD45"),
                    Guid.Parse("2C5A8E9A-EAC8-4E89-B43E-782263816DD0")
                };
                scanConfig.ScanType = BleScanType.LowLatency;

                scanConfig.SearchDeviceNames = new List<string>() { RensarenVehiclePrefix };

                BluetoothHelper.scanConfig = scanConfig;
            }

            return scanConfig;
        }

        /// <summary>
        /// Connects, reads the VIN, notes whether the helmet service is discovered and disconnects,
        /// returning the VIN or a placeholder text plus the helmet flag.
        /// </summary>
        private async Task<Tuple<string, bool>> ConnectToVehicleAndReadVINAndServices(IDevice miniZeusVehicle)
        {
            try
            {
                // A failed connect is swallowed; the Status check below decides the outcome.
                await miniZeusVehicle.ConnectWait();
            }
            catch (Exception)
            {
                this.WriteBLEMessagesToOutput($"Failed to connect to device: {miniZeusVehicle.Name}");
            }

            if (miniZeusVehicle.Status == ConnectionStatus.Connected)
            {
                var connectedGauge = miniZeusVehicle;
                this.WriteBLEMessagesToOutput($"connected to device: {connectedGauge.Name}");

                var advertisesHelmetService = false;
                var serviceDiscoveryTimer = Stopwatch.StartNew();
                // The discovery callback only sets a local flag. The value returned is whatever
                // the callback has set by the time the VIN read finishes, and the subscription is
                // not kept.
                connectedGauge.DiscoverServices().Subscribe(service =>
                {
                    ServiceInfo info = new ServiceInfo(service);
                    this.WriteBLEMessagesToOutput($"Service Discovered: {info.Name} at {serviceDiscoveryTimer.ElapsedMilliseconds}ms");

                    if (service.Uuid.ToString().ToUpper() == "2C5A8E9A-EAC8-4E89-B43E-782263816DD0")
                    {
                        advertisesHelmetService = true;
                    }
                });
                string vin;
                try
                {
                    vin = await ReadVINFromConnectedGauge(connectedGauge);
                }
                catch (Exception ex)
                {
                    this.Log().Error(ex, "Failed to read VIN from connected gauge.");
                    vin = $"Unable to read VIN from {connectedGauge.Name}".ToUpper();
                }
                this.WriteBLEMessagesToOutput($"VIN read: {vin}");

                // The device is disconnected even when the VIN read failed.
                connectedGauge.CancelConnection();
                this.WriteBLEMessagesToOutput($"disconnect from device: {connectedGauge.Name}");
                serviceDiscoveryTimer.Stop();
                return new Tuple<string, bool>(vin, advertisesHelmetService);
            }
            else
            {
                // A device that did not reach Connected yields an upper-cased "UNABLE TO CONNECT
                // TO <name>" and false.
                return new Tuple<string, bool>($"Unable to connect to {miniZeusVehicle.Name}".ToUpper(), false);
            }
        }

        /// <summary>
        /// Matches the advertised name case-insensitively, stops scanning before connecting, and on
        /// success binds the device and starts discovery.
        /// </summary>
        private async Task HandleActionOnNextForDeviceName(IDevice device, string deviceName)
        {
            if (device.Name.ToUpper() == deviceName.ToUpper())
            {
                this.StopScanningForRensarenVehicles();

                await device.ConnectWait();

                if (device.Status == ConnectionStatus.Connected)
                {
                    this.connectedDevice = device;
                    this.WriteBLEMessagesToOutput($"Connected to device by name: {this.connectedDevice.Name}");
                    this.WriteBLEMessagesToOutput($"Device.Uuid: {this.connectedDevice.Uuid.ToString()}");
                    // Raised here directly because the status subscription is only attached after
                    // discovery starts.
                    this.OnConnectionStatusChanged(ConnectionStatus.Connected);
                    this.DiscoverServicesAndCharacteristicsWhenConnected();
                    this.connectedDevice.WhenStatusChanged().Subscribe(this.OnConnectionStatusChanged);
                }
                else
                {
                    this.WriteBLEMessagesToOutput($"Failed to connect to device: {device.Name}");
                }
            }
        }

        /// <summary>
        /// Connects to each device found, reads its VIN and keeps the connection only when it
        /// equals vin; other devices are disconnected and the scan goes on.
        /// </summary>
        private async Task HandleActionOnNextForVIN(IDevice device, string vin)
        {
            await device.ConnectWait();

            if (device.Status == ConnectionStatus.Connected)
            {
                var connectedGauge = device;
                this.WriteBLEMessagesToOutput($"Connected to device: {connectedGauge.Name}");

                string gaugeVin = null;
                try
                {
                    gaugeVin = await this.ReadVINFromConnectedGauge(connectedGauge);
                }
                catch (Exception ex)
                {
                    // A gauge whose VIN can't be read does not match, so it is disconnected below.
                    this.Log().Error(ex, "Failed to read VIN from connected gauge.");
                }

                this.WriteBLEMessagesToOutput($"VIN read: {gaugeVin}");

                // ReadVINFromConnectedGauge returns upper case, so vin must be upper case to
                // match.
                if (gaugeVin == vin)
                {
                    this.connectedDevice = connectedGauge;

                    this.StopScanningForRensarenVehicles();

                    this.OnConnectionStatusChanged(ConnectionStatus.Connected);

                    // On Android any earlier discovery subscriptions are disposed before discovery
                    // starts.
                    if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
                    {
                        this.serviceDiscoveredSubscription?.Dispose();
                        this.characteristicDiscoveredSubscription?.Dispose();

                        this.WriteBLEMessagesToOutput("Service & characteristic discovery subscriptions disposed");
                    }

                    this.DiscoverServicesAndCharacteristicsWhenConnected();

                    this.connectedDevice.WhenStatusChanged().Subscribe(this.OnConnectionStatusChanged);
                }
                else
                {
                    connectedGauge.CancelConnection();
                    this.WriteBLEMessagesToOutput($"Keep looking. Disconnected from device: {connectedGauge.Name}");
                }

                connectedGauge = null;
            }
            else
            {
                this.WriteBLEMessagesToOutput($"Failed to connect to device: {device.Name}");
            }
        }

        /// <summary>
        /// Reads the VIN through a known service and characteristic, decodes the whole value as
        /// UTF-8 and returns it upper-cased.
        /// </summary>
        private async Task<string> ReadVINFromConnectedGauge(IDevice connectedGauge)
        {
            var timer1 = Stopwatch.StartNew();
            var vehicleInfoService = await connectedGauge.GetKnownService(Guid.Parse("8C9E5EEC-A54F-44BD-B69A-14072925F857"));
            timer1.Stop();

            var timer2 = Stopwatch.StartNew();
            var vehicleInfoCharacteristics = await vehicleInfoService.GetKnownCharacteristics(Guid.Parse("CEB0E071-E42A-466B-99FD-881BB68DED22"));
            timer2.Stop();

            this.WriteBLEMessagesToOutput($"        GetKnownService: {timer1.ElapsedMilliseconds}ms to get Vehicle Info service");
            this.WriteBLEMessagesToOutput($"GetKnownCharacteristics: {timer2.ElapsedMilliseconds}ms to get VIN characteristic");

            var vehicleIdentificationNumberResult = await vehicleInfoCharacteristics.Read();
            var vin = Encoding.UTF8.GetString(vehicleIdentificationNumberResult.Data, 0, vehicleIdentificationNumberResult.Data.Length);
            // An empty, whitespace-only or seventeen-X value is replaced by "Blank VIN (<device
            // name>)", which the return then upper-cases.
            if (string.IsNullOrWhiteSpace(vin) || vin.ToUpper() == "XXXXXXXXXXXXXXXXX")
            {
                vin = $"Blank VIN ({connectedGauge.Name})";
            }

            return vin.ToUpper();
        }

        /// <summary>
        /// The uuid argument must be upper case, because stored UUIDs are upper-cased for the
        /// comparison; First throws InvalidOperationException when that characteristic has not been
        /// discovered yet.
        /// </summary>
        private CharacteristicInfo GetCharacteristicByUUID(string uuid)
        {
            this.WriteBLEMessagesToOutput($"{ServiceCharacteristics.Count} Characteristics in collection");
            return ServiceCharacteristics.First(gsc => gsc.Characteristic.Uuid.ToString().ToUpper() == uuid);
        }

        /// <summary>
        /// Returns success when the gauge is already unlocked or has no passcode, and tries the
        /// passcode when it is Locked. On TooManyAttempts it fails without writing anything.
        /// </summary>
        private async Task<MiniZeusSyncResult> AttemptUnlockGauge(string passcode)
        {
            var passcodeCharInfo = GetCharacteristicByUUID("2205AB30-8D87-4734-A112-9AE485AF4571");
            var previousGaugePasscodeLockStatus = await CheckGaugeLockStatus(passcodeCharInfo.Characteristic);
            if (previousGaugePasscodeLockStatus == MiniZeusPasscodeStatus.Locked)
            {
                var wasSuccessfullyUnlocked = await UnlockGauge(passcodeCharInfo.Characteristic, passcode);

                if (!wasSuccessfullyUnlocked)
                {
                    return new MiniZeusSyncResult(
                        wasSuccess: false,
                        writeTimeInMs: 0L,
                        readTimeInMs: 0L,
                        errorMessage: $"Unable to unlock gauge with passcode: {passcode}");
                }
            }
            else if (previousGaugePasscodeLockStatus == MiniZeusPasscodeStatus.TooManyAttempts)
            {
                return new MiniZeusSyncResult(false, 0, 0, "Too many passcode attempts. Please power cycle the vehicle.");
            }

            // Times are zero because the unlock step is not timed.
            return new MiniZeusSyncResult(true, 0, 0, "");
        }

        /// <summary>
        /// Reads the characteristic and maps exact 4-byte patterns: all zeros is Locked, 1,0,0,0 is
        /// TooManyAttempts and all 255 is NoPasscodeSet.
        /// </summary>
        private async Task<MiniZeusPasscodeStatus> CheckGaugeLockStatus(IGattCharacteristic characteristic)
        {
            //Select and check status to see if the unit is locked or unlocked.
            var result = await characteristic.Read();

            if (ByteArrayCompare(result.Data, passcodeStatusIncorrectPasscode))
            {
                return MiniZeusPasscodeStatus.Locked;
            }
            else if (ByteArrayCompare(result.Data, passcodeStatusTooManyIncorrectAttempts))
            {
                return MiniZeusPasscodeStatus.TooManyAttempts;
            }
            else if (ByteArrayCompare(result.Data, passcodeStatusNoPasscodeSet))
            {
                return MiniZeusPasscodeStatus.NoPasscodeSet;
            }
            else
            {
                // Any other content, including data of a different length, counts as Unlocked.
                return MiniZeusPasscodeStatus.Unlocked;
            }
        }

        /// <summary>
        /// Writes the passcode and counts the unlock as successful when the next read echoes the
        /// same UTF-8 bytes.
        /// </summary>
        private async Task<bool> UnlockGauge(IGattCharacteristic characteristic, string passcode)
        {
            // "Create the passcode in ._UTF8Encoding format.
            byte[] passcodeToVerifyOnGauge = Encoding.UTF8.GetBytes(passcode);

            // "Write the identified characteristic with the created passcode in ._UTF8Encoding value."
            await characteristic.Write(passcodeToVerifyOnGauge);

            // "Select and check status to see if the unit is locked or unlocked."
            var readResult = await characteristic.Read();

            return ByteArrayCompare(readResult.Data, passcodeToVerifyOnGauge);
        }

        /// <summary>
        /// Subscribes to service discovery on connectedDevice and, for three service UUIDs, to
        /// their characteristics. Each characteristic is stored in ServiceCharacteristics, and two
        /// of them trigger reads and events.
        /// </summary>
        private void DiscoverServicesAndCharacteristicsWhenConnected()
        {
            this.WriteBLEMessagesToOutput("In DiscoverServicesAndCharacteristicsWhenConnected() method");
            try
            {
                // connectedDevice must be set before this runs; the outer try covers only setting
                // up the subscription, not the callbacks that run later.
                serviceDiscoveredSubscription = this.connectedDevice.DiscoverServices().Subscribe(service =>
                {
                    try
                    {
                        ServiceInfo info = new ServiceInfo(service);
                        this.WriteBLEMessagesToOutput($"Service discovered: {info.Name}");

                        if (
                            info.Service.Uuid.ToString().ToUpper() == "DBAFE810-03ED-4625-AEA4-2E901CD3DD45"
                            || info.Service.Uuid.ToString().ToUpper() == "8C9E5EEC-A54F-44BD-B69A-14072925F857"
                            || info.Service.Uuid.ToString().ToUpper() == "2C5A8E9A-EAC8-4E89-B43E-782263816DD0"
                        )
                        {
                            // The characteristic callback is async, so its awaited reads run after
                            // Subscribe returns, and any exception after an await falls outside
                            // the surrounding try.
                            this.characteristicDiscoveredSubscription = info.Service.DiscoverCharacteristics().Subscribe(async (characteristic) =>
                            {
                                var characteristicInfo = new CharacteristicInfo(characteristic);

                                this.WriteBLEMessagesToOutput($"Characteristic discovered: {characteristicInfo.Name}");

                                // Stored before the checks below, so UUID lookups for this
                                // characteristic succeed in the handlers that follow.
                                this.ManageServiceCharacteristicCollection(characteristicInfo);

                                // HasPasscodeBeenSet and IsGaugeUnlocked each read the passcode
                                // characteristic, so two reads happen before the event is raised.
                                if (characteristic.Uuid.ToString().ToUpper() == "2205AB30-8D87-4734-A112-9AE485AF4571")
                                {
                                    var hasPasscodeBeenSet = await this.HasPasscodeBeenSet();
                                    var isGaugeUnlocked = await this.IsGaugeUnlocked();

                                    var vehicleInfoEventArgs = new VehicleInfoEventArgs
                                    {
                                        IsPasscodeSet = hasPasscodeBeenSet,
                                        IsGaugeUnlocked = isGaugeUnlocked
                                    };

                                    this.OnPasscodeCharacteristicDiscovered(vehicleInfoEventArgs);
                                }

                                if (characteristic.Uuid.ToString().ToUpper() == "DDAAA25B-9811-4472-B28B-1ADA650CDE5D")
                                {
                                    var displayFirmwareVersionResult = await characteristic.Read();
                                    var displayFirmwareVersion = this.ByteArrayToText(displayFirmwareVersionResult.Data);

                                    this.WriteBLEMessagesToOutput($"Display firmware version: {displayFirmwareVersion}");

                                    // The hardware and BLE firmware version characteristics must
                                    // already be discovered; if either is still missing, the
                                    // lookup throws.
                                    var gaugeHardwareCharInfo = this.GetCharacteristicByUUID("8AC25B33-3B2D-4E74-AEE8-9E4185DBA956");
                                    var displayHardwareVersionResult = await gaugeHardwareCharInfo.Characteristic.Read();
                                    var displayHardwareVersion = this.ByteArrayToText(displayHardwareVersionResult.Data);

                                    this.WriteBLEMessagesToOutput($"Display hardware version: {displayHardwareVersion}");

                                    var firwmareCharInfo = this.GetCharacteristicByUUID("AE329A83-7122-4C65-AA91-5BAFC235084D");
                                    var displayBLEFirmwareVersionResult = await firwmareCharInfo.Characteristic.Read();

                                    var displayBLEFirmwareVersion = this.ByteArrayToText(displayBLEFirmwareVersionResult.Data);

                                    this.WriteBLEMessagesToOutput($"Display BLE firmware version: {displayBLEFirmwareVersion}");

                                    var vehicleInfoEventArgs = new VehicleInfoEventArgs
                                    {
                                        DisplayFirmwareVersion = displayFirmwareVersion,
                                        DisplayHardwareVersion = displayHardwareVersion,
                                        DisplayBLEFirmwareVersion = displayBLEFirmwareVersion
                                    };

                                    this.OnDisplayFirmwareVersionDiscovered(vehicleInfoEventArgs);
                                }
                            });
                        }

                        // Checked separately from the branch above, so the helmet event fires for
                        // the helmet service whether or not its characteristics have arrived.
                        if (info.Service.Uuid.ToString().ToUpper() == "2C5A8E9A-EAC8-4E89-B43E-782263816DD0")
                        {
                            var args = new VehicleInfoEventArgs { IsHelmetServiceDiscovered = true };
                            this.OnHelmetServiceDiscovered(args);
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Log().Error(ex, "Failed to discover service and/or characteristics.");
                    }
                });
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Failed to discover services and characteristics when connected.");
            }
        }

        /// <summary>
        /// Replaces any stored entry with the same UUID, so rediscovery keeps one entry per
        /// characteristic.
        /// </summary>
        private void ManageServiceCharacteristicCollection(CharacteristicInfo discoveredGeofenceCharacteristic)
        {
            try
            {
                // The lock is static, so it serializes updates across all instances even though
                // each instance has its own list.
                lock (serviceCharacteristicsLock)
                {
                    var currentCharacteristicInfo = this.ServiceCharacteristics.FirstOrDefault(gsc => gsc.Characteristic.Uuid == discoveredGeofenceCharacteristic.Characteristic.Uuid);
                    if (currentCharacteristicInfo != null)
                    {
                        this.WriteBLEMessagesToOutput($"Removing service characteristic: {currentCharacteristicInfo.Name}");
                        this.ServiceCharacteristics.Remove(currentCharacteristicInfo);
                    }

                    this.WriteBLEMessagesToOutput($"Adding service characteristic: {discoveredGeofenceCharacteristic.Name}");
                    this.ServiceCharacteristics.Add(discoveredGeofenceCharacteristic);
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Exception caught in ManageGeofenceServiceCharacteristicCollection");
            }
        }

        /// <summary>
        /// Succeeds only if every result succeeded; times are summed and non-blank errors are
        /// joined with ", ". For example, (true,10,20,"") and (false,5,7,"9 ") give (false,15,27,"9
        /// , ").
        /// </summary>
        private MiniZeusSyncResult CombineMiniZeusSyncResults(List<MiniZeusSyncResult> results)
        {
            var wasSuccess = true;
            long writeTimeInMs = 0;
            long readTimeInMs = 0;
            var errorMessage = string.Empty;

            foreach (var result in results)
            {
                wasSuccess = wasSuccess && result.WasSuccess;
                writeTimeInMs += result.WriteTimeInMs;
                readTimeInMs += result.ReadTimeInMs;

                if (!string.IsNullOrWhiteSpace(result.ErrorMessage))
                {
                    errorMessage += $"{result.ErrorMessage}, ";
                }
            }

            return new MiniZeusSyncResult(wasSuccess, writeTimeInMs, readTimeInMs, errorMessage);
        }

        /// <summary>
        /// Called once directly after a match and then for each status the device reports; the
        /// event fires for every status, with IsConnectedToVehicle true only for Connected.
        /// </summary>
        private void OnConnectionStatusChanged(ConnectionStatus status)
        {
            this.WriteBLEMessagesToOutput($"OnConnectionStatusChanged(), status: {status}");

            var vehicleInfoEventArgs = new VehicleInfoEventArgs
            {
                IsConnectedToVehicle = status == ConnectionStatus.Connected
            };

            if (status == ConnectionStatus.Connected)
            {
                if (this.connectedDevice != null)
                {
                    vehicleInfoEventArgs.AdvertisedBleDeviceName = this.connectedDevice.Name;
                }
            }

            this.OnConnectedToVehicle(vehicleInfoEventArgs);
        }

        /// <summary>
        /// The default is 600 ms. It is used between the write and the read-back in the one-byte
        /// setters, but not in SetPasscode or SetGeofence.
        /// </summary>
        private async Task WaitForB1GaugeToStoreValuesToNVRAM(int delayInMs = 600)
        {
            // This prevents the MiniZeus from getting into a state where, after doing too many consecutive reads/writes, 
            // it will forget what it even wrote long enough to verify what it writes.
            // Assumption is that it needs time to actually store the value when it's written.
            await Task.Delay(delayInMs);
        }

        /// <summary>
        /// Only when the user prefers metric units is the value treated as km/h and converted,
        /// rounding up: 25 becomes 15.53 and then 16. Otherwise it is returned unchanged.
        /// </summary>
        private int ConvertToMPH(int speedInKPH)
        {
            var convertedSpeed = speedInKPH;
            if (User.StaticUseMetricUnits)
            {
                convertedSpeed = (int)Math.Ceiling(Models.Units.Speed.InKilometersPerHour(speedInKPH).MilesPerHour);
            }
            return convertedSpeed;
        }

        /// <summary>
        /// Counts zero bytes anywhere in the array and decodes that many fewer bytes from the
        /// start, so {0x41, 0x42, 0, 0} decodes two bytes to "AB"; null gives an empty string.
        /// </summary>
        private string ByteArrayToText(byte[] bytes)
        {
            if (bytes == null)
            {
                return string.Empty;
            }

            var numBytes = bytes.Length;

            var numNulls = bytes.Count(b => b == 0);

            numBytes -= numNulls;

            return Encoding.UTF8.GetString(bytes, 0, numBytes);
        }

        private async Task ReadAllGeofenceCharacteristics()
        {
            var geofence1Characteristic = GetCharacteristicByUUID("19663515-C671-4DF9-A7B5-4C3A7E292AE5");
            var geofence2Characteristic = GetCharacteristicByUUID("3AC1F084-1FFE-4499-8D29-B3E5F660B691");
            var geofence3Characteristic = GetCharacteristicByUUID("45F563A5-A88E-4834-831C-B10338D7E83A");

            var readTimer = Stopwatch.StartNew();

            var geofence1Result = await geofence1Characteristic.Characteristic.Read();
            var geofence2Result = await geofence2Characteristic.Characteristic.Read();
            var geofence3Result = await geofence3Characteristic.Characteristic.Read();

            readTimer.Stop();
            var readTime = readTimer.ElapsedMilliseconds;
        }

        /// <summary>
        /// Formats as "byte[] { 1, 2, }", with a trailing comma after the last byte.
        /// </summary>
        private string ByteArrayToString(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder("byte[] { ");
            foreach (var b in bytes)
            {
                sb.Append(b + ", ");
            }
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Decodes the fixed 25-byte description field starting at byte 10; zero padding decodes as
        /// NUL characters and stays in the string.
        /// </summary>
        private string GetGeofenceDescription(Plugin.BluetoothLE.CharacteristicGattResult result)
        {
            return Encoding.UTF8.GetString(result.Data, (int)GeoFenceIndices.GeofenceDesc, GeofenceDescLength);
        }

        /// <summary>
        /// Returns the coordinates as one flat list alternating latitude and longitude: a count of
        /// 2 at byte 45 reads 16 bytes from byte 46 and yields 4 values.
        /// </summary>
        private List<double> GetGeofencePoints(Plugin.BluetoothLE.CharacteristicGattResult result)
        {
            Stopwatch geofenceCoordinateTimer = new Stopwatch();
            geofenceCoordinateTimer.Start();
            int numLatAndLongPairs = result.Data[(int)GeoFenceIndices.GeofencePoints];
            int length = LatAndLongLength * 2 * numLatAndLongPairs;
            var points = new List<double>();
            int index = (int)GeoFenceIndices.LatLongPairs;
            // i advances 4 bytes at a time until the end of the coordinate pairs.
            for (int i = index, end = index + length; i < end; i += LatAndLongLength)
            {
                var latOrLongValueBytes = GetBytes(result.Data, i, LatAndLongLength);
                points.Add(UncompressLatitudeOrLongitudeValue(latOrLongValueBytes));
            }
            geofenceCoordinateTimer.Stop();
            return points;
        }

        /// <summary>
        /// Reverses the given array in place on big-endian platforms, then divides by the scale
        /// factor, so 47123456 becomes 47.123456.
        /// </summary>
        private double UncompressLatitudeOrLongitudeValue(byte[] latOrLongValue)
        {
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(latOrLongValue);
            }
            return (double)BitConverter.ToInt32(latOrLongValue, 0) / CompressionFactor;
        }
        #endregion
    }
}
