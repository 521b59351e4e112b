/*
 * Drives portable generators over Bluetooth LE. It scans for advertising units and turns each
 * found device into a Generator model, subscribes to the device's notify characteristic, and
 * writes start and stop commands to its write characteristic. StartReadingTelemetryUpdates stores
 * a per-device callback in deviceScans. GetKnownDeviceOrScanForGenerator then looks the device up
 * and runs ProcessScannedDevice and that callback, which subscribes and adds the generator to
 * telemetrySubscriptions. Notifications reach ProcessSubscriptionNotification, which parses
 * 21-byte packets into readings, moves power status and raises the static
 * GeneratorTelemetryUpdated event; a subscription timeout with no data marks the generator Off.
 * The public methods and the notification handler reach the subscription list and scan flag
 * through one SafeMutex, and the power-up grace flag and powering-down counter are single fields
 * shared by every tracked generator.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Plugin.BluetoothLE;
using DalleVik.Portable.BluetoothLE;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.Telemetry;
using DalleVik.Portable.Services.Equipments;
using DalleVik.Portable.Storage;
using Splat;
using Device = Xamarin.Forms.Device;

#endregion

namespace DalleVik.Portable.BluetoothLEPowerGen
{
	public partial class PowerGeneratorService : IPowerGeneratorService, IBluetoothLEService, IEnableLogger
	{
		#region Constants
		//for old development endpoint and later
		public const string BTDeviceNamePrefixP2500 = "P2500iEBT";
		public const string BTDeviceNamePrefixP3200 = "P3200iEBT";
		/// <summary>
		/// Anchored at the start of the device name, so ParseGeneratorModelFromDeviceName keeps
		/// only the leading "P" plus four digits plus "iEBT" and drops any suffix the device adds.
		/// </summary>
		public const string GeneratorModelNamePattern = @"^P\d\d\d\diEBT";

		//Adding this since we have old engineering samples that were not updated.
		public const string BTDeviceNamePrefixP3200EngineeringSample = "P3500iEBT";

		//for both P2500iEBT and P3200iEBT
		public const string BTDiscoverServiceGuid = "0000FEE7-0000-1000-8000-00805F9B34FB";
		/// <summary>
		/// One of the two service UUIDs in ScanConfig's filter; it is upper-cased there before
		/// Guid.Parse, which accepts either case.
		/// </summary>
		private const string P2500AndP3200iEBTServiceGuid = "6e400001-b5a3-f393-e0a9-e50e24dcca9e";
		
		/// <summary>
		/// Characteristic that ToggleGeneratorPower writes StartCommand or StopCommand to.
		/// </summary>
		private const string P2500AndP3200iEBTWriteCharGuid = "6e400002-b5a3-f393-e0a9-e50e24dcca9e";
		/// <summary>
		/// Characteristic whose notifications carry both 21-byte telemetry packets and 6-byte
		/// command replies; the same UUID is used to subscribe and to end the subscription.
		/// </summary>
		private const string P2500And3200iEBTNotifyCharGuid = "6e400003-b5a3-f393-e0a9-e50e24dcca9e";

		//Data Response Indices (Both 2500 and 3200 generators use the same values)
		//REF: Docs/Api/ThirdParty/P3200XReferenceLABRev2017-05-23.pdf for descriptions of data
		//generators return a set of 21 bytes at a time, each index here is relative to that response
		public const int TelemetryUpdateDataLength = 21;

		/// <summary>
		/// Offsets of the two-byte values (4, 6, 10, 16) are read big-endian through GetBytes;
		/// offsets 12, 13 and 14 are single bytes.
		/// </summary>
		public const int IndexACVoltage = 4;
		public const int IndexACCurrent = 6;
		public const int IndexRpm = 10;
		public const int IndexPowerPercentage = 12;
		public const int IndexFuelLevelPercentage = 13;
		public const int IndexWorkingCondition = 14;
		public const int IndexTotalRuntime = 16;

		//Extra command execution and response bytes
		public static readonly byte[] StartCommand = { 0x55, 0xAA, 0x06, 0x02, 0x00, 0x07 };
		public static readonly byte[] StopCommand = { 0x55, 0xAA, 0x06, 0x02, 0x01, 0x08 };
		/// <summary>
		/// Its length of 6 is how ProcessSubscriptionNotification tells a command reply from a
		/// telemetry packet, and ParseCommandResult reports success only on an exact byte-for-byte
		/// match.
		/// </summary>
		public static readonly byte[] SuccessResponseInDecimal = { 0x55, 0xAA, 0x06, 0x82, 0xF0, 0x77 };
        private readonly byte[] failureResponseInDecimal = { 0x55, 0xAA, 0x06, 0x02, 0xF1, 0xF8 };

        private readonly byte[] mysteriousPowerUpResponseInDecimal =  { 0x55, 0xAA, 0x07, 0x31, 0x24, 0x00, 0x5B };

        private readonly byte[] commandResetValue = { 0x55, 0xAA, 0x06, 0x02, 0x02, 0x09 };

		#endregion Constants

		#region Private Fields

		private readonly IBLEAdapterService bleAdapterService;
		private readonly IEquipmentRepository equipmentRepository;
		private readonly IEquipmentTelemetryService equipmentTelemetryService; //only exists to be used with the telemetry subscription timeout events
        private readonly IEquipmentSpecificationsServiceClient specificationsService;
        private readonly IEventHub eventHub;

        /// <summary>
        /// One lock for scan state, deviceScans and telemetrySubscriptions; callers record whether
        /// WaitAsync succeeded so that finally blocks release only a lock they hold.
        /// </summary>
        private SafeMutex mutex = new SafeMutex();
		/// <summary>
		/// Makes the telemetry-started message go out on the first 21-byte packet handled after
		/// construction; it is cleared right after that publish.
		/// </summary>
		private bool telemetryJustStartedFlowing = true;
		/// <summary>
		/// Counts telemetry packets that arrive while a generator is PoweringDown; it is one
		/// counter for the whole service, not one per generator.
		/// </summary>
		private int poweringDownTelemCount;
		#endregion Private Fields

		#region Public Properties 
		/// <summary>
		/// Filled by ProcessScannedDevice and cleared each time StartScanningForDevices begins a
		/// new scan.
		/// </summary>
		public ObservableCollection<IBluetoothLEEnabled> DiscoveredDevices { get; set; } = new ObservableCollection<IBluetoothLEEnabled>();
		#endregion Public Properties

		#region Protected Members

		/// <summary>
		/// Keyed by the device identifier string, which must match device.Uuid.ToString()
		/// (lowercase, hyphenated) for onDeviceFoundAction to find the callback. Adding a callback
		/// for a key replaces any earlier one.
		/// </summary>
		protected Dictionary<string, Action<IDevice>> deviceScans = new Dictionary<string, Action<IDevice>>();
		protected bool isScanningForDevices;
		/// <summary>
		/// Generators that currently have an active notify subscription; notification and
		/// connection-status handlers look the generator up here by BleDeviceIdentifier.
		/// </summary>
		protected List<Generator> telemetrySubscriptions = new List<Generator>();
		/// <summary>
		/// 2000 ms without a notification triggers ProcessTelemetrySubscriptionTimeout for that
		/// subscription.
		/// </summary>
		protected TimeSpan telemetrySubscriptionTimeout = new TimeSpan(0, 0, 0, 0, 2000);
		/// <summary>
		/// Set back to DateTime.MinValue on every subscription timeout.
		/// </summary>
		protected DateTime telemetryPublishLastDateTime = DateTime.MinValue;
		private BLEScanConfig scanConfig; //this is requested often, holding onto it for less object allocation.
		private bool showDebugInfo;

		//If the gen is powered on via the AlbeTia app, and the telem subscription cancels before the gen is done initializing, it breaks things hard.
		private bool giveExtraTelemetrySubscriptionTimeoutOnPowerUp;

		#endregion Protected Members

		#region Public Members
		public static event EventHandler<GeneratorTelemetryEventArgs> GeneratorTelemetryUpdated;
		
		/// <summary>
		/// Built once on first access and then reused. The scan uses low latency and filters on the
		/// two service UUIDs and the three name prefixes; only one needs to match.
		/// </summary>
		protected BLEScanConfig ScanConfig
		{
			get
			{
				if (scanConfig == null)
				{
					scanConfig = new BLEScanConfig
					{
						ScanType = BleScanType.LowLatency,
						//these are names that will be looked for, only one needs to match, but the other is a fallback.
						ServiceUuids = new List<Guid>
						{
							Guid.Parse(P2500AndP3200iEBTServiceGuid.ToUpper()),
							Guid.Parse(BTDiscoverServiceGuid.ToUpper()),
						},
						SearchDeviceNames = new List<string>
						{
							BTDeviceNamePrefixP2500, BTDeviceNamePrefixP3200, BTDeviceNamePrefixP3200EngineeringSample
						}
					};
				}
				return scanConfig;
			}
		}
		#endregion Public Members

		#region Properties
		public bool IsScanning
		{
			// Reads false when no adapter service was injected instead of throwing.
			get { return bleAdapterService?.BLEAdapter.IsScanning ?? false; }
		}

		#endregion Properties

		#region Constructors

		public PowerGeneratorService(IBLEAdapterService bleAdapterService, IEquipmentRepository equipmentRepository,
            IEquipmentTelemetryService equipmentTelemetryService, IEquipmentSpecificationsServiceClient specificationsService, IEventHub eventHub)
		{
			this.bleAdapterService = bleAdapterService;
			this.equipmentRepository = equipmentRepository;
			this.equipmentTelemetryService = equipmentTelemetryService;
		    this.specificationsService = specificationsService;
		    this.eventHub = eventHub;
		}

		#endregion Constructors

		#region Methods

		#region IPowerGeneratorService Members
		public void Initialize()
		{
			bleAdapterService.InitializeBluetoothAdapter();
		}


		/// <summary>
		/// Returns true right away if a scan is already marked active, without clearing
		/// DiscoveredDevices or restarting the scan.
		/// </summary>
		public async Task<bool> StartScanningForDevices()
		{
			bool result = false;
			PrintDebugOutput($"is starting. Adapter.IsScanning: {IsScanning}, isScanningForDevices: {isScanningForDevices}");
			bool isLocked = false;
			try
			{
			    isLocked = await mutex.WaitAsync();
                if (isScanningForDevices)
				{
					//already scanning
					return true;
				}
				DiscoveredDevices.Clear();
				// Each device the adapter reports is handed to ProcessScannedDevice, which may add
				// a Generator to DiscoveredDevices.
				result = await bleAdapterService.StartScan(ScanConfig, ProcessScannedDevice);
				// Set after StartScan returns, whatever its result, so a later call treats the
				// scan as running until StopScanningForDevices clears the flag.
				isScanningForDevices = true;
			}
			finally
			{
			    if (isLocked)
			    {
			        mutex.Release();
			    }
				
			}
			PrintDebugOutput($"has completed. result: {result}, Adapter.IsScanning: {IsScanning}, isScanningForDevices: {isScanningForDevices}");
			return result;
		}

		/// <summary>
		/// Stops the adapter scan before taking the lock, then clears the flag under a blocking
		/// Wait rather than WaitAsync.
		/// </summary>
		public void StopScanningForDevices()
		{
			PrintDebugOutput($"is startin. Adapter.IsScanning: {IsScanning}, isScanningForDevices: {isScanningForDevices}");
			bleAdapterService.StopScan(ScanConfig);
			mutex.Wait();
			try
			{
				isScanningForDevices = false;
			}
			finally
			{
				mutex.Release();
			}
			
			PrintDebugOutput($"has completed. Adapter.IsScanning: {IsScanning}, isScanningForDevices: {isScanningForDevices}");
		}


		public Task ScanForDevice(string bleDeviceIdentifier, Action<IDevice> onDeviceFound = null)
		{
			throw new NotImplementedException("Not needed for PowerGeneratorService");
		}

		/// <summary>
		/// Works only when BleDeviceIdentifier parses as a non-empty GUID; otherwise it returns
		/// before taking the lock, and the finally block then skips Release.
		/// </summary>
		public async Task DisconnectDevice(IBluetoothLEEnabled device)
		{
			PrintDebugOutput("('" + device.BleDeviceIdentifier + "'): is starting ...", true);
			bool isLocked = false;
			try
			{
				var deviceId = Guid.Empty;
				if (!string.IsNullOrEmpty(device.BleDeviceIdentifier))
				{
					Guid.TryParse(device.BleDeviceIdentifier, out deviceId);
				}
				if (deviceId == Guid.Empty)
				{
					return;
				}
				isLocked = await mutex.WaitAsync();
				await bleAdapterService.DisconnectDevice(deviceId);
				// Removes every subscription entry with this identifier, so duplicates from
				// repeated subscribe calls are dropped together.
				telemetrySubscriptions.RemoveAll(a => a.BleDeviceIdentifier == device.BleDeviceIdentifier);
			}
			finally
			{
				if (isLocked)
				{
					mutex.Release();
				}
			}
			PrintDebugOutput("('" + device.BleDeviceIdentifier + "'): ... has completed.", true);
		}

		/// <summary>
		/// IMPORTANT:
		/// This functions as both a polling for the generators power status (after subscribing to some non-existent telemetry data) and a way to
		/// send commands to it. As such, after each command, unless subscribed to fresh telemetry, the subscription will trigger after
		/// a certain amount of time and begin looking for, and finding, the last BLE command sent to the generator. If it is a power ON
		/// command, the next pull will indicate it is turned on, and it will begin returning related telemetry data. If the command was
		/// a power OFF request, the next subscription data pull will find the power is OFF, and it will return null, indicating no
		/// telemetry data to parse.
		/// </summary>
		/// <param name="generator"></param>
		/// <returns></returns>
		public async Task<bool> StartReadingTelemetryUpdates(Generator generator)
		{
			var deviceUuid = generator.BleDeviceIdentifier;
			PrintDebugOutput("for deviceUuid " + deviceUuid + " has started.");
			// Runs only after the device has been found. It builds the subscription with the
			// notify characteristic, the notification and timeout handlers and the 2000 ms
			// timeout, then subscribes and adds the generator to telemetrySubscriptions, all while
			// holding the lock.
			Action<IDevice> action = async (device) =>
			{
				PrintDebugOutput("for deviceUuid " + deviceUuid + " - found device, subscribing to telemetry");
				bool isSubscriptionLocked = false;
				try
				{
					isSubscriptionLocked = await mutex.WaitAsync();
					var subscription = new BLESubscriptionParameter<Generator>(generator, P2500And3200iEBTNotifyCharGuid,
						ProcessSubscriptionNotification, telemetrySubscriptionTimeout, ProcessTelemetrySubscriptionTimeout);
					PrintDebugOutput($"BLESubscriptionParameter object created: {subscription.HashCodeID}");
					await bleAdapterService.SubscribeToCharacteristicValue(subscription);
					telemetrySubscriptions.Add(generator);
					if (showDebugInfo)
					{
						PrintDebugOutput($"{telemetrySubscriptions.Count} generators in telemetrySubscriptions list");
					}
				}
				catch (Exception)
				{
				}
				finally
				{
					if (isSubscriptionLocked)
					{
						mutex.Release();
					}
				}
			};
			bool result = false;
			bool isLocked = false;
			try
			{
				isLocked = await mutex.WaitAsync();
				Generator existingSubscription = telemetrySubscriptions.FirstOrDefault(a => a.BleDeviceIdentifier == deviceUuid);
				PrintDebugOutput($"for device {deviceUuid} has started. existingSubscription={existingSubscription}");
				// A generator that is already subscribed gets no new callback, so calling this
				// again for it does not subscribe twice.
				if (existingSubscription == null)
				{
					if (deviceScans.ContainsKey(deviceUuid))
					{
						deviceScans.Remove(deviceUuid);
					}
					deviceScans.Add(deviceUuid, action);
				}
				// Reports true once the bookkeeping finishes; the subscription itself happens
				// later and asynchronously, so the result does not confirm it.
				result = true;
			}
			finally
			{
				if (isLocked)
				{
					mutex.Release();
				}
			}
			// Called after the lock is released because the found-device callback takes the same
			// lock.
			GetKnownDeviceOrScanForGenerator(deviceUuid);
			PrintDebugOutput("for " + deviceUuid + " has ended.");
			return result;
		}

		public async Task<bool> StopReadingTelemetryUpdates(Generator generator)
		{
			var deviceUuid = generator.BleDeviceIdentifier;
			PrintDebugOutput("has started. deviceUuid: " + deviceUuid);
			// Ends the BLE subscription before removing the bookkeeping entry; the returned result
			// comes only from the adapter call.
			bool result = await bleAdapterService.EndSubscriptionToCharacteristic(deviceUuid, P2500And3200iEBTNotifyCharGuid);
			bool isLocked = false;
			try
			{
				isLocked = await mutex.WaitAsync();
				Generator existingSubscription = telemetrySubscriptions.FirstOrDefault(a => a.BleDeviceIdentifier == generator.BleDeviceIdentifier);
				if (existingSubscription != null)
				{
					telemetrySubscriptions.Remove(existingSubscription);
				}
			}
			finally
			{
				if (isLocked)
				{
					mutex.Release();
				}
			}
			PrintDebugOutput($"has ended. deviceUuid: {deviceUuid}, result: {result}");
			return result;
		}
        
		public async Task ToggleGeneratorPower(Generator generator)
		{
			string deviceUuid = generator.BleDeviceIdentifier;
			PrintDebugOutput("has started. deviceUuid: " + deviceUuid);

			if (string.IsNullOrEmpty(deviceUuid))
			{
				this.Log().Error(
					"The Generator identified by '" + generator.Id +
					"' does not have a BleDeviceIdentifier value specified. Cannot toggle its power.");
			}

			try
			{
				byte[] writeCommand = null;
				// Unknown or Off leads to a start; On, PoweringUp and PoweringDown all lead to a
				// stop. The new status is applied before the write, so it stays set if the send
				// throws and the exception is logged.
				if (generator.PowerStatus == PowerStatusValue.Unknown || generator.PowerStatus == PowerStatusValue.Off)
				{
					generator.ApplyStatusUpdates(PowerStatusValue.PoweringUp);
					// Makes the next subscription timeout skip marking the generator Off, so the
					// unit has time to start before it is read as off.
					giveExtraTelemetrySubscriptionTimeoutOnPowerUp = true;
					writeCommand = StartCommand;
                    App.Localytics.TagEvent(AnalyticsEventTags.RensarenPowerGenerator.PowerOn);
                }
				else
				{
					generator.ApplyStatusUpdates(PowerStatusValue.PoweringDown);
					writeCommand = StopCommand;
				    App.Localytics.TagEvent(AnalyticsEventTags.RensarenPowerGenerator.PowerOff);
				}
				PrintDebugOutput($"sending command {writeCommand} to deviceUuid: {deviceUuid}");
				await bleAdapterService.SendCommandToDevice(deviceUuid, P2500AndP3200iEBTWriteCharGuid, writeCommand);
				    
			}
			catch (Exception ex)
			{
				this.Log().Error(ex);
			}
			PrintDebugOutput($"has ended. deviceUuid: {deviceUuid}");
		}

		#endregion IPowerGeneratorService Members

		#region Protected Methods
		protected void GetKnownDeviceOrScanForGenerator(string bleDeviceIdentifier)
		{
			PrintDebugOutput($"for bleDeviceIdentifier: {bleDeviceIdentifier}");
			// Brings the adapter up first so GetKnownDevice has an initialized adapter to query.
			bleAdapterService.InitializeBluetoothAdapter();

			Action<IDevice> onDeviceFoundAction = (device) =>
			{
				// With a null device the lookup key becomes the literal "null".
				string deviceUuid = device == null ? "null" : device?.Uuid.ToString();
				if (device == null)
				{
					if (Device.RuntimePlatform == Device.iOS)
					{
						PrintDebugOutput($"onDeviceFoundAction: device ID {bleDeviceIdentifier} could not be found by BLEAdapterService.GetKnownDevice(). The IDevice object returned is null.");
					}
					else if (Device.RuntimePlatform == Device.Android)
					{
						PrintDebugOutput($"onDeviceFoundAction: the IDevice object returned by BLEAdapterService.GetKnownDevice() is null");
					}
				}
				else
				{
					PrintDebugOutput($"onDeviceFoundAction: Device found, uuid: {device.Uuid}");
				}

				if (deviceScans.ContainsKey(deviceUuid))
				{
					PrintDebugOutput($"onDeviceFoundAction: device UUID {deviceUuid} has matching action to find.");
					// Runs the scanned-device handling (status subscription, service discovery,
					// model lookup) before the stored callback subscribes to the characteristic.
					ProcessScannedDevice(device);
					deviceScans[deviceUuid](device);
				}
				else
				{
					PrintDebugOutput(
						$"onDeviceFoundAction: device was not found in deviceScans list. No action taken.");
					App.Localytics.TagEvent(AnalyticsEventTags.RensarenPowerGenerator
						.P2500iEBT_GetKnownDeviceFailedToFindByID);
				}
			};

			try
			{
				//check known devices for the generator first
				bleAdapterService.GetKnownDevice(Guid.Parse(bleDeviceIdentifier), onDeviceFoundAction);
			}
			catch (Exception ex)
			{
				this.Log().Error(ex, "GetKnownDevice() for P2500iEBT or P3200iEBT generator threw exception.");
			}
		}

        /// <summary>
        /// Async void, so callers cannot await it and its exceptions are handled only by its own
        /// catch. The order matters: services and characteristics are discovered before the
        /// generator is built, so a later subscription finds the notify characteristic.
        /// </summary>
        protected async void ProcessScannedDevice(IDevice device)
        {
            var deviceName = device.Name;
            var deviceUuid = device.Uuid.ToString();

            //P2500iEBT or P3200iEBT, these may be shorter than 6 characters... doesn't matter, we check these two devices first, from the moment a login is required.
            string model = ParseGeneratorModelFromDeviceName(device.Name); 
            
            PrintDebugOutput($"Device.Name={deviceName}, Device.Uuid={deviceUuid}, model={model}");
            try
            {
                SubscribeToDeviceStatusChanges(device);
                await bleAdapterService.DiscoverServicesAndCharacteristics(device);

                Generator generator = null;

                // A unit already saved in the repository is preferred; otherwise the generator is
                // built from the specifications for the parsed model, e.g. "P3200iEBT" from
                // "P3200iEBT-01".
                var equipment = await equipmentRepository.FindByDeviceUuid(deviceUuid);
                if (equipment != null)
                {
                    generator = Generator.Parse(equipment);
                }
                else if(model != null)
                {
                    generator = await specificationsService.GetAsync<Generator>(model, "");
                    
                }

                if (generator != null)
                {
                    // The identifier is overwritten with device.Uuid.ToString(), which keeps it in
                    // the form that deviceScans and telemetrySubscriptions are keyed by.
                    generator.BleDeviceName = deviceName;
                    generator.BleDeviceIdentifier = deviceUuid;
                    generator.AdvertisedBleDeviceName = deviceName;
                    if (string.IsNullOrEmpty(generator.Name))
                    {
                        generator.Name = deviceName;
                    }

                    DiscoveredDevices.Add(generator);
                    PrintDebugOutput($"device '{deviceName}' is added to DiscoveredDevices. count: {DiscoveredDevices.Count}, wasAlreadyKnown: {equipment!=null}");
                }
                else
                {
                    var message = $@"No specifications were found for Generator model '{model}'.";
                    this.Log().Warn(message);
                    PrintDebugOutput(message);
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Exception in ProcessScannedDevice()");
            }
        }

        protected void ProcessSubscriptionNotification(string deviceUuid, byte[] data)
        {
            PrintDebugOutput($"Data received for deviceUuid: {deviceUuid}. data.Length: {data.Length}", true);

            bool mutexLocked = false;
            try
            {
                // Takes the lock synchronously because the handler is a plain callback;
                // mutexLocked is set only after Wait returns, so finally does not release a lock
                // it never got.
                mutex.Wait();
                mutexLocked = true;
                Generator generator =
                    telemetrySubscriptions.FirstOrDefault(a => a.BleDeviceIdentifier == deviceUuid);

                if (generator != null)
                {
                    // Only lengths 21 and 6 are acted on; notifications of any other length are
                    // dropped silently.
                    bool dataLengthMatchesTelemetryUpdate = data.Length == TelemetryUpdateDataLength;
                    bool dataLengthMatchesSuccessResponse = data.Length == SuccessResponseInDecimal.Length;

                    if (dataLengthMatchesTelemetryUpdate)
                    {

                        generator.ApplyNewTelemetryValues(ParseDataToGeneratorTelemetry(generator.GuidKey, generator.SerialNumber, data));

                        if (telemetryJustStartedFlowing)
                        {
                        eventHub.Publish(new GeneratorTelemetryStartedMessage());
                        telemetryJustStartedFlowing = false;
                        }
                        //Somehow the generator continues to send data when switched off... So we only trust it to respond back for the stop/start command
                        bool poweringDownTelemLimitReached = poweringDownTelemCount >= 5;
                        if (generator.PowerStatus != PowerStatusValue.PoweringDown || poweringDownTelemLimitReached)
                        {
                            generator.ApplyStatusUpdates(PowerStatusValue.On);
                            poweringDownTelemCount = 0;
                            App.Localytics.TagEvent(AnalyticsEventTags.RensarenPowerGenerator.PowerOn);
                        }
                        else
                        {
                            poweringDownTelemCount++;
                        }

                        // Raised for each 21-byte packet, whatever the power status.
                        OnGeneratorTelemetryUpdated(generator.ConnectedDataProperties.ConnectedTelemetryProperties);
                        //if a command is issued successfully, the next read is the same value as the command with length == 6
                    }
                    else if (dataLengthMatchesSuccessResponse)
                    {
                        if (showDebugInfo)
                        {
                            bool success = ParseCommandResult(data);
                            string result = (success) ? "Succeeded" : "Failed";
                            PrintDebugOutput("the command " + result, true);
                        }
                    }
                }
                else
                {
                    PrintDebugOutput(
                        $"No generator telemetry subscription could be found for deviceUuid: {deviceUuid}. No data updates applied.", true);
                }
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "FAiled to process subscription notification.");
            }
            finally
            {
                if (mutexLocked)
                {
                    mutex.Release();
                }
            }
        }

        /// <summary>
        /// Returns null for a null array or any length other than 21. Otherwise it builds seven
        /// readings, each stamped with the current UTC time.
        /// </summary>
        protected GeneratorTelemetry ParseDataToGeneratorTelemetry(string generatorId, string serialNumber, byte[] data)
		{
			if (data == null || data.Length != TelemetryUpdateDataLength)
			{
				return null;
			}

			GeneratorTelemetry result = new GeneratorTelemetry();
			result.EquipmentId = generatorId;
			result.SerialNumber = serialNumber;
			result.AppSku = AppSku.ORV;
			result.CreatedDateTime = DateTime.UtcNow;

			var values = new List<TelemetryReading>();
			var acVoltageValue = BitConverter.ToInt16(GetBytes(data, IndexACVoltage, 2), 0);
			values.Add(new TelemetryReading
			{
				Name = "acVoltage",
				DoubleValue = acVoltageValue,
				TimestampUTCDateTime = DateTime.UtcNow
			});

			var acCurrentValue = BitConverter.ToInt16(GetBytes(data, IndexACCurrent, 2), 0);
			// The raw current is divided by 16 before multiplying by voltage: raw current 32 and
			// 120 V give 32 / 16 × 120 = 240 W.
			var acWattsValue = (acCurrentValue / 16.0) * acVoltageValue;
			values.Add(new TelemetryReading
			{
				Name = "acWattage",
				DoubleValue = acWattsValue,
				TimestampUTCDateTime = DateTime.UtcNow
			});

			// Decodes two bytes the same way as voltage, e.g. bytes 0x0E, 0x10 at offsets 10 and
			// 11 give 0x0E10 = 3600.
			short rpmValue = BitConverter.ToInt16(GetBytes(data, IndexRpm, 2));
			values.Add(new TelemetryReading
			{
				Name = "engineRpm",
				DoubleValue = rpmValue,
				TimestampUTCDateTime = DateTime.UtcNow
			});

			values.Add(new TelemetryReading
			{
				Name = "powerOutput",
				DoubleValue = double.Parse(data[IndexPowerPercentage].ToString()),
				TimestampUTCDateTime = DateTime.UtcNow
			});


			// The byte goes through its decimal text and is parsed back, so 3 becomes 3.0;
			// GetFuelPercentageFromFuelBars then gives 3 × 100 / 5 = 60%, and 7 is clamped to 100.
			double fuelLevelPercentageBars = double.Parse(data[IndexFuelLevelPercentage].ToString());
			var fuelLevelPercentageValue = GetFuelPercentageFromFuelBars(fuelLevelPercentageBars);
			values.Add(new TelemetryReading
			{
				Name = "fuelLevel",
				DoubleValue = fuelLevelPercentageValue,
				TimestampUTCDateTime = DateTime.UtcNow
			});

			var workingCondition = data[IndexWorkingCondition];
			// BitArray numbers bits from least significant, so index 2 is the bit worth 4 and
			// index 5 the bit worth 32; e.g. 0x04 sets index 2 only.
			BitArray workingConditionBitArray = new BitArray(new byte[] { workingCondition });
			if (workingConditionBitArray[2]) //1 is normal, 0 is overload
			{
				// Runs after the powerOutput reading has been added, so the lookup finds it and
				// replaces its percentage with 111.
				var powerReading = values.FirstOrDefault(t => t.Name == "powerOutput");
				if (powerReading != null) //If power output data is unreliable, make it something that will still trigger a white bar.
				{
					powerReading.DoubleValue = 111;
				}
			}

			var engineOverheatStatus = workingConditionBitArray[5]; //1 is normal, 0 is overheated
			values.Add(new TelemetryReading
			{
				Name = "engineTemperature",
				BooleanValue = engineOverheatStatus,
				TimestampUTCDateTime = DateTime.UtcNow
			});

			// Two bytes from offset 16, read big-endian into a signed short, so values of 0x8000
			// and above come out negative.
			short totalRuntimeValue = BitConverter.ToInt16(GetBytes(data, IndexTotalRuntime, 2));
			values.Add(new TelemetryReading
			{
				Name = "totalRuntime",
				DoubleValue = totalRuntimeValue,
				TimestampUTCDateTime = DateTime.UtcNow
			});

			result.Values = values;

			if (showDebugInfo)
			{
				PrintDebugOutput($"result.Values: {result.Values.Count()}", true);
			}


			return result;
		}

		/// <summary>
		/// Fails on null or any length other than 6; beyond that, only an exact match with
		/// SuccessResponseInDecimal counts as success.
		/// </summary>
		protected bool ParseCommandResult(byte[] commandResult)
		{
			    if (commandResult == null || commandResult.Length != SuccessResponseInDecimal.Length)
			    {
			        return false;
			    }

			    if (commandResult.SequenceEqual(SuccessResponseInDecimal))
			    {
			        return true;
			    }

			    return false;
			}

			/// <summary>
			/// Called by the adapter when no notification arrives within
			/// telemetrySubscriptionTimeout. A generator that is not powered on sends no telemetry,
			/// so a timeout is read as Off.
			/// </summary>
			protected void ProcessTelemetrySubscriptionTimeout(BLESubscriptionParameter subscription)
			{
				//with no responses, after the subscription timeout this gets run... the Generator does not support telemetry until powered on
				//it eventually will run every time a new subscription is made... may want to avoid that somehow.
				PrintDebugOutput($"subscription.Key {subscription.Key}) has triggered for BLESubscriptionParameter object: {subscription.HashCodeID}");
				Generator generator = subscription.GetDevice<Generator>();
				if (generator == null)
				{
					return;
				}
				// A pending power-up grace is spent on the first timeout that follows and is not
				// reset per generator, so one start command shields only one timeout.
				if (giveExtraTelemetrySubscriptionTimeoutOnPowerUp)
				{
					//don't turn it off while we just turned it on
					giveExtraTelemetrySubscriptionTimeoutOnPowerUp = false;
				}
				else
				{
					generator.ApplyStatusUpdates(PowerStatusValue.Off);
				}
				// Records the current telemetry even when the status was left unchanged by the
				// grace flag.
				equipmentTelemetryService.RecordTelemetry(generator, generator.ConnectedDataProperties.ConnectedTelemetryProperties);

				//reset published datetime so that the updateTelemetryStatuses method will update the connection status and last telemetry sent.
				telemetryPublishLastDateTime = DateTime.MinValue;
			}
		#endregion Protected Methods

		#region Protected Methods

		/// <summary>
		/// The event is static, so handlers attached here get updates from every service instance,
		/// with this instance as sender.
		/// </summary>
		protected virtual void OnGeneratorTelemetryUpdated(IConnectedTelemetry connectedTelemetryProperties)
		{
			GeneratorTelemetryEventArgs args = new GeneratorTelemetryEventArgs
			{
				GeneratorTelemetry = connectedTelemetryProperties
			};
			GeneratorTelemetryUpdated?.Invoke(this, args);
		}
		#endregion Protected Methods

		#region Private Methods

		private Generator GetGeneratorWithTelemetrySubscription(string deviceUuid)
		{
			return telemetrySubscriptions.FirstOrDefault(a => a.BleDeviceIdentifier == deviceUuid);
		}

		private void SubscribeToDeviceStatusChanges(IDevice device)
		{
			// Status changes are tracked for every scanned device, but the handler acts only for
			// generators found in telemetrySubscriptions.
			device.WhenStatusChanged().Subscribe(status =>
			{
				SyncDeviceAndGeneratorConnectionStatus(device, status);
			});
		}

		private void SyncDeviceAndGeneratorConnectionStatus(IDevice device, ConnectionStatus status)
		{
			// Any state other than Connected or Disconnected leaves IsConnected unchanged.
			if (status == ConnectionStatus.Connected || status == ConnectionStatus.Disconnected)
			{
				Generator generator = this.GetGeneratorWithTelemetrySubscription(device.Uuid.ToString());
				if (generator != null)
				{
					if (status == ConnectionStatus.Connected)
					{
						PrintDebugOutput($"{DateTime.Now} device {device.Uuid} connected!");
						generator.IsConnected = true;
					}
					else if (status == ConnectionStatus.Disconnected)
					{
						PrintDebugOutput($"{DateTime.Now} device {device.Uuid} disconnected!");
						generator.IsConnected = false;
					}
				}
			}
		}
		/// <summary>
		/// The fuel byte is the count of lit bars on the generator's fuel gauge; a full tank lights
		/// FuelBarsWhenFull of them.
		/// </summary>
		private static double GetFuelPercentageFromFuelBars(double fuelBars)
			=> Math.Max(0, Math.Min(100, fuelBars * 100 / FuelBarsWhenFull));

		/// <summary>
		/// With 5 bars as full, each bar is worth 20%.
		/// </summary>
		private const double FuelBarsWhenFull = 5;

		/// <summary>
		/// Copies the bytes and, on little-endian hosts, reverses them so BitConverter reads the
		/// device's big-endian order: 0x00, 0x78 becomes 0x78, 0x00, which reads as 120.
		/// Buffer.BlockCopy throws if startIndex plus numberOfBytes runs past the source.
		/// </summary>
		private byte[] GetBytes(byte[] sourceArray, int startIndex, int numberOfBytes = 2)
		{
			var resultArray = new byte[numberOfBytes];
			Buffer.BlockCopy(sourceArray, startIndex, resultArray, 0, numberOfBytes);

			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(resultArray);
			}
			return resultArray;
		}

		private string ParseGeneratorModelFromDeviceName(string name)
		{
			if (name != null)
			{
				// A new Regex is built on each call; Match runs again after IsMatch to get the
				// matched text.
				Regex regex = new Regex(GeneratorModelNamePattern);
				if (regex.IsMatch(name))
				{
					return regex.Match(name).Value;
				}
			}
			return name;
		}

		/// <summary>
		/// CallerMemberName fills caller with the calling member's name; the class name is put in
		/// front of it only when includeClassName is true.
		/// </summary>
		private void PrintDebugOutput(string message, bool includeClassName = false, [CallerMemberName] string caller = null)
		{
			if (showDebugInfo)
			{
				string callingClassName = (includeClassName) ? $"{nameof(PowerGeneratorService)}."
				+ caller : "";
			}
		}

		#endregion Private Methods
		#endregion Methods

	}

}
