/*
 * Drives the Bluetooth LE adapter through a scan, connect, discover and subscribe life cycle.
 * StartScan merges a config into the running scan, and ProcessScanResult hands each new device to
 * the matching callback. DiscoverServicesAndCharacteristics connects and starts discovery, which
 * fills the characteristic map that reads, writes and subscriptions depend on.
 * SubscribeToCharacteristicValue can register before discovery; the subscription is then enabled
 * once its characteristic appears. StopScan and the disconnect methods tear this down in reverse.
 * Diagnostic text is filtered by level, then buffered or raised through an event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BluetoothLE;
using DalleVik.Portable.Extensions;
using Splat;
using Device = Plugin.BluetoothLE;

namespace DalleVik.Portable.BluetoothLE
{
	public partial class BLEAdapterService : IEnableLogger, IDisposable
	{
		#region properties
		protected IAdapter bleAdapter = null;
		public IAdapter BLEAdapter
		{
			// Falls back to the plugin's shared adapter whenever no adapter has been assigned to
			// the field.
			get => bleAdapter ?? CrossBleAdapter.Current;
		}
		#endregion

		#region delegates
        /// <summary>
        /// The constructor turns on all five levels by default. SendToDiagnosticsOutput drops any
        /// message whose level is not in DiagnosticLevels.
        /// </summary>
        public enum DiagnosticLevelValue
		{
			DeviceFound = 0,
			DeviceCharacteristics = 1,
            SubscriptionNotification = 2,
			SendCommands = 3,
			Other = 4
		}

		public List<DiagnosticLevelValue> DiagnosticLevels { get; protected set; } = new List<DiagnosticLevelValue>();
		/// <summary>
		/// Used as the initial delay, in seconds, before the first tick of each subscription's wait
		/// timer.
		/// </summary>
		public int WaitTimeoutInSeconds = 2;
		public event EventHandler<string> OnDiagnosticsOutput;
        #endregion

        #region Code constructors/initializers
	    protected bool isInitialized = false;
		/// <summary>
		/// Fills DiagnosticLevels with every enum value, so all diagnostic output passes the level
		/// filter until SetDiagnosticsOutputSettings narrows it.
		/// </summary>
		public BLEAdapterService(IThreadInvocationHelper threadHelper)
		{
			this.threadHelper = threadHelper;

			foreach(var enumVal in Enum.GetValues(typeof(DiagnosticLevelValue)))
			{
				if(enumVal is DiagnosticLevelValue diagnosticLevelValue)
				{
					this.DiagnosticLevels.Add(diagnosticLevelValue);
				}
			}
		}

        public void Dispose()
        {
	        // A null config makes StopScan do a full stop: the scan ends, discovery subscriptions
	        // are dropped and the scanner is disposed, with no restart.
	        this.StopScan(null);
        }

		/// <summary>
		/// Runs once per instance. Later calls return at once because isInitialized is never reset
		/// in this code.
		/// </summary>
		public void InitializeBluetoothAdapter()
	    {
		    this.PrintDebugOutput($"is starting. isInitialized: {isInitialized}");
		    if (isInitialized)
		    {
			    this.PrintDebugOutput("Adapter is already initialized; returning");
			    return;
		    }

		    // Adding this first because had a customer who was stuck on a sleeping state trying to log in: think this may have been resolved in SDK 5.4.0
		    if (BLEAdapter.Status == AdapterStatus.Unknown)
		    {
				// Polls up to 8 times at 250 ms, so it waits at most 2 seconds for the adapter to
				// leave the Unknown state. It blocks the calling thread while it waits.
				for (int i = 0; i < 8; i++)
				{
					this.PrintDebugOutput($"BLEAdapter.Status is Unknown. Thread.Sleep for {250} ms");
					Thread.Sleep(250);
					if (BLEAdapter.Status != AdapterStatus.Unknown)
					{
						break;
					}
				}

				if (BLEAdapter.Status == AdapterStatus.Unknown)
				{
					this.Log().Error(new Exception(), 
						"BLEAdapter.Status was still Unknown on app launch after 2 second delay. Unable to connect to generator on home tab.");
				}
		    }
		    
		    this.PrintDebugOutput($"has completed, BLEAdapter.Status: {BLEAdapter.Status}");
		    // Set even when the status is still Unknown, so later calls never wait again;
		    // StartScan then rejects the Unknown status itself.
		    isInitialized = true;
	    }
        #endregion

        #region Code controls/manipulation
        /// <summary>
        /// Returns false without scanning when the config has no searchable items, when the
        /// callback is missing, or when the adapter is Unknown or off. A null scanConfig passes
        /// validation and means the current configuration is reused.
        /// </summary>
        public async Task<bool> StartScan(BLEScanConfig scanConfig, Action<IDevice> onDeviceFound)
        {
			this.PrintDebugOutput($"is starting. scanConfig: {scanConfig}, onDeviceFound: {onDeviceFound}");
            this.InitializeBluetoothAdapter();

			// Validation
			if (scanConfig != null && scanConfig.AllSearchableItems().Any() == false)
            {
                this.Log().Error($"ERROR: The ScanConfig parameter must contain at least 1 ServiceUuid value.  Scan will NOT be started!");
                return false;
            }

            // Scan results are routed to the stored callback of the matching config, so a scan
            // without a callback would have nowhere to deliver devices.
            if (onDeviceFound == null)
            {
                this.Log().Error($"ERROR: The action parameter to be called when a new identified device is found is required.  Scan will NOT be started!");
                return false;
            }
            
            // A missing adapter is treated the same as an Unknown status.
            var bleStatus = this.BLEAdapter != null ? this.BLEAdapter.Status : AdapterStatus.Unknown;
            if (bleStatus == AdapterStatus.Unknown || bleStatus == AdapterStatus.PoweredOff)
            {
                this.Log().Warn($"The BluetoothLE adapter has reported a status of '{bleStatus}'.  Scanning cannot continue.");
                return false;
            }

			// Setup
			this.StopScan(null, false);
			// The preceding StopScan(null, false) stops the scanner and drops discovery
			// subscriptions but keeps configuredScans and currentScanConfig, so the new config is
			// merged with those. Clearing ScanResults means devices seen before are reported to
			// callbacks again.
			this.ScanResults.Clear();
			bool hadError = false;
			bool fLocked = false;
			try
			{
				// The mutex is static, so this also waits on scans and subscriptions run by any
				// other instance.
				fLocked = await mutex.WaitAsync();

				// Stays false for a null config. A new scanner is then created only because
				// StopScan(null, false) has already set bleScanner to null.
				var hasConfigChanged = scanConfig != null && this.ProcessNewScanConfig(scanConfig, onDeviceFound);

				// Start the scan
				if (this.bleScanner == null || hasConfigChanged)
				{
					this.PrintDebugOutput($"starting scan of devices for currentScanConfig.ServiceUuids={this.currentScanConfig.ServiceUuids.Count}");

					// Each unique device the adapter reports flows into ProcessScanResult, which
					// dedupes it and invokes the first matching config's callback.
					this.bleScanner = this.BLEAdapter.ScanForUniqueDevices(this.currentScanConfig).Subscribe(this.ProcessScanResult);
				}
				else
				{
					this.PrintDebugOutput($"scan will not be started. bleScanner={this.bleScanner}, hasConfigChanged={hasConfigChanged}");
				}
			}
			catch (Exception e)
			{
				hadError = true;
				this.Log().Error(e, $"Error attempting to start new scan using bluetoothLE adapter. All scans are terminated.");
			}
			finally
			{
				if (fLocked)
				{
					mutex.Release();
				}
			}

			// The cleanup happens after the lock is released because StopScan takes the same
			// mutex.
			if (hadError)
			{
				this.StopScan(null);
				return false;
			}

			return true;
		}

		// Having the start and restart differentiated because the restart occurs within the semaphore timers/processes and they need to be wholly synchronized to work correctly
        public void StopScan(BLEScanConfig scanConfig)
        {
	        StopScan(scanConfig, true);
        }


		/// <summary>
		/// With a null config this stops everything. With a config, it removes that config's items
		/// from the merged scan and restarts on what remains, unless restartScan is false or
		/// nothing remains. For example, if scans A and B are merged and A is stopped, the scan
		/// restarts for B alone.
		/// </summary>
		protected virtual void StopScan(BLEScanConfig scanConfig, bool restartScan = true)
	    {
		    this.PrintDebugOutput($"is starting. serviceUuids={scanConfig?.ServiceUuids?.Count}, [bleScanner={this.bleScanner}, IsScanning={this.BLEAdapter?.IsScanning}]");

			bool fDisposeBleAdapter = false;
		    bool fRestartScan = false;
		    // This is a blocking wait, unlike the WaitAsync used in StartScan, so StopScan can be
		    // called from synchronous callbacks and timers.
		    mutex.Wait();
		    try
		    {
				this.BLEAdapter.StopScan();

			    // Disconnect from devices ... key since some devices serve 1 connection at a time
			    foreach (var foundDevice in this.ScanResults)
			    {
				    // Only devices with no characteristic subscription are dropped, so live
				    // notification streams survive a scan stop.
				    if (foundDevice.Status == ConnectionStatus.Connected && this.HasActiveSubscription(foundDevice) == false)
				    {
					    foundDevice.CancelConnection();
				    }
			    }

			    // Ignore any further services or characteristics since the scan has stopped - may restart below accordingly
			    foreach (var bleDiscoverService in this.bleDiscoverServices)
			    {
				    // Disposing these stops further service callbacks, so no new characteristics
				    // are recorded after a stop.
				    bleDiscoverService.Value.Dispose();
			    }

				this.bleDiscoverServices.Clear();
				
				foreach (var bleCharacteristicsService in this.bleCharacteristicsServices)
				{
					bleCharacteristicsService.Value.Dispose();
				}
				this.bleCharacteristicsServices.Clear();

			    if (scanConfig == null)
			    {
				    this.PrintDebugOutput("scanConfig parameter is null - force-stopping all scans. Nothing will be restarted.");
				    fDisposeBleAdapter = true;
			    }
			    else
			    {
					// A config item was provided: find it in config set for a match
				    if (this.configuredScans.Any(a => a.Key.Id == scanConfig.Id))
				    {
					    // Remove the config from the scan
					    this.configuredScans.Remove(this.configuredScans.First(a => a.Key.Id == scanConfig.Id).Key);
				    }

				    // An empty config is created so that RemoveSearchableConfig and the item check
				    // below do not run against null.
				    if (this.currentScanConfig == null)
				    {
					    this.currentScanConfig = new BLEScanConfig();
				    }

				    // Remove any items from the current config that are in the passed paramter
				    this.currentScanConfig.RemoveSearchableConfig(scanConfig);

					// Restart the scan - unless explicitly told not to restart
					if (restartScan && this.currentScanConfig.AllSearchableItems().Any())
				    {
					    this.PrintDebugOutput(
						    $"currentScanConfig still contains {this.currentScanConfig.ServiceUuids.Count} serviceUuids for scanning - restarting scan");
					    // The restart is deferred until after the mutex is released; the new
					    // scanner's callbacks take the same mutex.
					    fRestartScan = true;
				    }
				    else
				    {
						// Nothing is being scanned for: dispose of the BLE Adapter
					    this.currentScanConfig = null;
					    // Clearing the merged config means the next StartScan builds a new one
					    // from its own config.
					    fDisposeBleAdapter = true;
					    this.PrintDebugOutput("no other devices to scan; currentScanConfig is null and adpater is disposed.");
				    }
			    }
		    }
		    catch (Exception e)
		    {
			    this.Log().Error(e);
		    }
		    finally
		    {
			    mutex.Release();
		    }

			// This runs outside the lock so that scan results arriving at once can take the mutex
			// in ProcessScanResult.
			if (fRestartScan)
		    {
				this.bleScanner = this.BLEAdapter.ScanForUniqueDevices(this.currentScanConfig).Subscribe(this.ProcessScanResult);
			}

		    if (fDisposeBleAdapter)
		    {
				// Only the scanner subscription is disposed; the adapter object itself is kept.
				this.DisposeBLEAdapter();
		    }
			// This debug line reads the adapter status again after any restart or dispose, so it
			// reports the final state.
			this.PrintDebugOutput($"has completed.[currentScanConfig={this.currentScanConfig?.ServiceUuids.Count}, bleScanner={this.bleScanner}, IsScanning={this.BLEAdapter.IsScanning}, restartScan={restartScan}, disposeBleAdapter={fDisposeBleAdapter}]");
	    }
		
		/// <summary>
	    /// Not thread safe: retrieves a specified known device to the Bluetooth adapter
	    /// </summary>
	    /// <param name="deviceId"></param>
	    /// <param name="onDeviceFound"></param>
	    public void GetKnownDevice(Guid deviceId, Action<IDevice> onDeviceFound)
	    {
		    this.PrintDebugOutput($"looking for deviceId '{deviceId}'", true);

		    // When the adapter does not know the device, it scans with a temporary config holding
		    // the device id. The callback fires once for the first match, and a 30-second
		    // background timer stops that scan if nothing is found. On timeout the callback is not
		    // called at all.
		    this.BLEAdapter.GetKnownDevice(deviceId).Subscribe(foundDevice =>
		    {
			    if (foundDevice == null)
			    {
				    this.PrintDebugOutput($"device '{deviceId}' not found in known devices - starting scan", true);

					// No device found: need to start the adapter and perform a scan for the device
				    var scanConfig = new BLEScanConfig();
					// Note: the scan filter on the advertised service uuid has some problems (at least on IOS). Once a device is found do filter it for the right uuid
				    scanConfig.ServiceUuids = new List<Guid>() { deviceId };

					// Start the scan
				    this.StartScan(scanConfig, (device) =>
				    {
					    // The scan is stopped before the device is handed back, so connecting does
					    // not compete with an ongoing scan for this id.
					    this.PrintDebugOutput($"scanning for deviceId '{deviceId}' was successful - stopping scan and returning device '{device.Name}'", true);

					    // Device found: no need to continue scan because we're going to establish a connection
					    this.StopScan(scanConfig);
					    onDeviceFound(device);
				    }).Forget();

				    // Wait 30-seconds for the device: if it doesn't connect, stop scanning
				    threadHelper.StartTimerOnBackgroundThread(TimeSpan.FromSeconds(30), () =>
				    {
					    // This also runs after a successful find; StopScan is then called a second
					    // time with the same config.
					    this.PrintDebugOutput($"scanning for deviceId '{deviceId}' has expired - stopping scan and returning null", true);

					    // Ending the scan for this unknown device
					    this.StopScan(scanConfig);
					    return false;
				    });
				}
			    else
			    {
				    onDeviceFound(foundDevice);
			    }
		    });
	    }

		/// <summary>
		/// Only devices already in ScanResults can be found here, so a scan must have reported the
		/// device first.
		/// </summary>
		public async Task<bool> DiscoverServicesAndCharacteristics(Guid deviceUuid)
		{
			var device = this.ScanResults.FirstOrDefault(a => a.Uuid == deviceUuid);
			if (device == null)
			{
				this.Log().Error($"ERROR: No scan was found for the device '{deviceUuid}'.  No characteristics are available.");
				return false;
			}

			return await DiscoverServicesAndCharacteristics(device);
		}

		/// <summary>
		/// Connects and waits, then starts service discovery. Returns true once discovery is
		/// subscribed, not when it finishes: characteristics reach deviceCharacteristics later,
		/// through ProcessDiscoveredService and ProcessDiscoveredCharacteristic.
		/// </summary>
		public async Task<bool> DiscoverServicesAndCharacteristics(IDevice device)
		{
			try
			{
				this.InitializeBluetoothAdapter();
				await device.ConnectWait();
			}
			catch
			{
				this.Log().Error($"Error connecting to bluetooth device '{device.Name}'.");
				return false;
			}
			
			if (device.Status == ConnectionStatus.Connected)
			{
				var deviceUuid = device.Uuid.ToString();

				this.Log().Info($"Connection established to bluetooth device '{device.Name}'.");

				// A repeat call for the same device disposes the earlier discovery subscription
				// first, so services are not processed twice.
				if (this.bleDiscoverServices.ContainsKey(deviceUuid))
				{
					this.bleDiscoverServices[deviceUuid].Dispose();
					this.bleDiscoverServices[deviceUuid] =
						device.DiscoverServices().Subscribe(this.ProcessDiscoveredService);
				}
				else
				{
					this.bleDiscoverServices.Add(deviceUuid,
						device.DiscoverServices().Subscribe(this.ProcessDiscoveredService));
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns null when the characteristic has not been discovered or cannot be read.
		/// Otherwise it returns the bytes from a single read.
		/// </summary>
		public async Task<byte[]> ReadCharacteristicValue(string deviceUuid, string characteristicUuid)
        {
			byte[] resultBytes = null;
            // This key must match the "deviceUuid.characteristicUuid" form used when
            // characteristics are stored during discovery.
            var deviceCharacteristicKey = $"{deviceUuid}.{characteristicUuid}";
            IGattCharacteristic characteristic = null;
            if (this.deviceCharacteristics.ContainsKey(deviceCharacteristicKey) == false)
            {
                Splat.LogHost.Default.Warn($"Characteristic identifier '{deviceCharacteristicKey}' not found by scan.");
            }
            else
            {
                characteristic = this.deviceCharacteristics[deviceCharacteristicKey];
            }
            
            if (characteristic == null)
            {
	            var result =
		            $"Characteristic identifier '{characteristicUuid}' could not be found on device '{deviceUuid}.";
	            Splat.LogHost.Default.Error(result);

	            this.PrintDebugOutput(result);
                return resultBytes;
            }
            if (characteristic.CanRead() == false)
            {
	            var result = $"Characteristic identifier '{characteristicUuid}' does not support read.";
                Splat.LogHost.Default.Error(result);
	            this.PrintDebugOutput(result);
                return resultBytes;
            }

            // Read the characteristic and return the found value
            var data = await characteristic.Read();
            resultBytes = data.Data;

            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine($"Characteristic {characteristicUuid} value has been Read:{Environment.NewLine}");
            // The dump lists each byte as hex, so a read of { 0x01, 0x1F } prints entries 1 and
            // 1F.
            stringBuilder.AppendLine(this.ParseDiagnostics(resultBytes));
            
            this.PrintDebugOutput(stringBuilder.ToString());

            return resultBytes;
        }

		/// <summary>
		/// Returns true only when the device is already connected and notifications were enabled
		/// now. A false result can still leave the subscription registered as pending.
		/// </summary>
		public async Task<bool> SubscribeToCharacteristicValue<T>(BLESubscriptionParameter<T> subscriptionParameter) where T : class, IBluetoothLEEnabled
        {
            this.PrintDebugOutput($"is starting ...", true);
            bool success = false;
            // Checked before the lock, so an invalid parameter never touches the subscription map.
            if (subscriptionParameter.IsValid() == false)
            {
                this.PrintDebugOutput("SubscriptionParameter is invalid. Subscription not created; method completed.");
                return false;
            }

            var deviceUuid = subscriptionParameter.Device.BleDeviceIdentifier;
            var characteristicUuid = subscriptionParameter.CharacteristicUuid.ToString();
            var characteristicKey = subscriptionParameter.Key;

			IGattCharacteristic characteristic = null;
			bool fLocked = false;
            try
            {
	            // mutex is held while the map is changed, because ProcessScanResult, StopScan and
	            // EnableSubcriptionForCharacteristic use the same map.
	            fLocked = await mutex.WaitAsync();
			    // If a subscription on the incoming key already exists, remove it and replace it with incoming parameter
			    if (this.characteristicSubscriptions.Any(a => a.Key.Key == characteristicKey))
			    {
				    this.PrintDebugOutput("A subscription already exists for device characteristic identifier '" + characteristicKey + "'. Disposing of it to replace with incoming value.");
				    var existingSubscription = this.characteristicSubscriptions.FirstOrDefault(a => a.Key.Key == characteristicKey);
					// An existing subscription with this key is fully disposed, including its wait
					// timer and its notification stream, before the new parameter takes its place.
					this.RemoveSubscriptionFromDictionaryAndStopTimer(existingSubscription);
			    }
			    // Added with a null stream before the characteristic is known.
			    // ProcessDiscoveredCharacteristic finds this entry later and enables notifications
			    // when the characteristic appears.
			    this.characteristicSubscriptions.Add(subscriptionParameter, null);

			    if (this.deviceCharacteristics.ContainsKey(characteristicKey))
			    {
				    characteristic = this.deviceCharacteristics[characteristicKey];
			    }

			    if (characteristic == null)
			    {
				    this.PrintDebugOutput($"Characteristic identifier '{characteristicUuid}' has not yet been found on device '{deviceUuid}'.");
				    // Returns false but leaves the pending entry in place; the finally block still
				    // releases the lock.
				    return false;
			    }

			    if (characteristic.CanNotify() == false)
			    {
				    this.PrintDebugOutput($"Characteristic identifier '{characteristicUuid}' does not support notify.");
				    // A characteristic that cannot notify never gets a pending entry, so discovery
				    // will not try to enable it later.
				    if (this.characteristicSubscriptions.ContainsKey(subscriptionParameter))
				    {
					    this.characteristicSubscriptions.Remove(subscriptionParameter);
				    }
				    return false;
			    }
			}
			finally
			{
				if (fLocked)
				{
					mutex.Release();
				}
			}

			// When the device is connected, the subscription is enabled now.
			// EnableSubcriptionForCharacteristic replaces the pending entry, because it is the
			// same reference.
			if (characteristic.Service.Device.IsConnected())
            {
                this.PrintDebugOutput($"device is connected. Enabling subscription now.");
                success = await this.EnableSubcriptionForCharacteristic(characteristic, subscriptionParameter);
                // An analytics event is recorded whenever an enable is attempted on a connected
                // device.
                App.Localytics.TagEvent(AnalyticsEventTags.RensarenPowerGenerator.ConnectedBluetooth);
            }
            else
            {
                this.PrintDebugOutput($"Device is not connected. Subscription will be enabled when characteristic is identified.");
            }

            return success;
        }


        /// <summary>
        /// Removes every subscription with this key. Notifications are turned off only if no
        /// subscription at all remains, on any device or characteristic.
        /// </summary>
        public async Task<bool> EndSubscriptionToCharacteristic(string deviceUuid, string characteristicUuid)
        {
            var deviceCharacteristicKey = $"{deviceUuid}.{characteristicUuid}";

            IGattCharacteristic characteristic = null;
            if (this.deviceCharacteristics.ContainsKey(deviceCharacteristicKey) == false)
            {
                Splat.LogHost.Default.Warn($"Characteristic identifier '{deviceCharacteristicKey}' not found by scan.");
            }
            else
            {
                characteristic = this.deviceCharacteristics[deviceCharacteristicKey];
            }
            if (characteristic == null)
            {
                Splat.LogHost.Default.Error($"Characteristic identifier '{characteristicUuid}' could not be found on device '{deviceUuid}.");
                return false;
            }
            if (characteristic.CanNotify() == false)
            {
                Splat.LogHost.Default.Error($"Characteristic identifier '{characteristicUuid}' does not support notify.");
                return false;
            }

			var fLocked = false;
			try
			{
				fLocked = await mutex.WaitAsync();

				// This overload finds every entry whose key matches and disposes each one along
				// with its timer and stream.
				this.RemoveSubscriptionFromDictionaryAndStopTimer(deviceCharacteristicKey);
			}
			finally
			{
				if (fLocked)
				{
					mutex.Release();
				}
			}
			
			// The check looks at the whole map, so one subscription on another device keeps this
			// characteristic notifying.
			if (this.characteristicSubscriptions.Any())
			{
				// There are still subscriptions; don't disable notifications since consumers are still listening
				return true;
			}

			try
			{
                // Only a NullReferenceException is caught here; other exceptions propagate to the
                // caller.
                await characteristic.DisableNotifications();
            }
            catch (NullReferenceException e)
            {
                this.Log().Error(e);
                this.PrintDebugOutput($"ERROR: Disable notifications failed for Device.Characteristic: {deviceCharacteristicKey}. {e.Message}");
            }

			// The connection is kept while a scan is running; otherwise the device is disconnected
			// once its last subscription ends.
			if (this.bleScanner == null || BLEAdapter.IsScanning == false)
			{
				characteristic.Service.Device.CancelConnection();
			}

            return true;
        }

	    /// <summary>
	    /// This overload sends a write without response, because no response action is passed.
	    /// </summary>
	    public async Task SendCommandToDevice(string deviceUuid, string characteristicUuid, byte[] commandValue)
	    {
			await this.SendCommandToCharacteristic(deviceUuid, characteristicUuid, commandValue);
		}


		/// <summary>
		/// Response bytes reach responseAction asynchronously after the write completes.
		/// </summary>
		public async Task<byte[]> SendCommandToDevice(string deviceUuid, string characteristicUuid, byte[] commandValue, Action<byte[]> responseAction)
	    {
		    return await this.SendCommandToCharacteristic(deviceUuid, characteristicUuid, commandValue, responseAction);
	    }

		/// <summary>
		/// Disconnects a device; ui layer should call <see cref="BLEAdapterService.EndSubscriptionToCharacteristic"/> first, if applicable
		/// </summary>
		/// <param name="bleDeviceIdentifier"></param>
		/// <returns></returns>

		public async Task DisconnectDevice(string bleDeviceIdentifier)
		{
			// Guid.Parse throws a FormatException when the identifier is not a valid GUID string.
			await this.DisconnectDevice(Guid.Parse(bleDeviceIdentifier));
		}


		/// <summary>
		/// Returns a completed task at once; the actual disconnect runs later, inside the
		/// subscription callback, when the adapter answers.
		/// </summary>
		public Task DisconnectDevice(Guid bleDeviceIdentifier)
		{
			this.BLEAdapter.GetKnownDevice(bleDeviceIdentifier).Subscribe(foundDevice =>
			{
				this.PrintDebugOutput($"is starting. bleDeviceIdentifier: {bleDeviceIdentifier}");
				// Copied to a list because EndSubscriptionToCharacteristic removes entries from
				// the same map.
				var allDeviceSubscriptions = this.characteristicSubscriptions.Where(a => a.Key.DeviceUuid == bleDeviceIdentifier).ToList();
				if (allDeviceSubscriptions != null &&  allDeviceSubscriptions.Any())
				{
					this.PrintDebugOutput($"bleDeviceIdentifier: {bleDeviceIdentifier} found {allDeviceSubscriptions.Count()} subscriptions to be disconnected ...");
					foreach (var subscription in allDeviceSubscriptions)
					{
						// Each removal is started without waiting, so CancelConnection below can
						// run before every subscription has ended.
						this.EndSubscriptionToCharacteristic(bleDeviceIdentifier.ToString(), subscription.Key.CharacteristicUuid.ToString()).Forget();
					}
				}
				
				if (foundDevice == null)
				{
					this.PrintDebugOutput($"device '{bleDeviceIdentifier}' not found in known devices - nothing to disconnect");
					return;
				}

				foundDevice.CancelConnection();
				this.PrintDebugOutput($"has completed. bleDeviceIdentifier: {bleDeviceIdentifier}, Device.Status={foundDevice.Status}");

				App.Localytics.TagEvent(AnalyticsEventTags.RensarenPowerGenerator.DisconnectedBluetooth);
			});
			return Task.CompletedTask;
	    }
        #endregion

        #region Code diagnostics
        /// <summary>
        /// A null list keeps the current levels. The capacity is the buffer length that triggers
        /// condensing while no handler is attached.
        /// </summary>
        public void SetDiagnosticsOutputSettings(List<DiagnosticLevelValue> diagnosticLevels, int outputMaxCapacity = 3000)
        {
            if (diagnosticLevels != null)
            {
                this.DiagnosticLevels = diagnosticLevels;
            }

            this.diagnosticOutputBuilderMaxCapacity = outputMaxCapacity;
        }

		public void SendToDiagnosticsOutput(DiagnosticLevelValue diagnosticLevel, string diagnosticOutput)
		{
			// The debug print happens before the level filter, so it also shows messages at levels
			// that are switched off.
			if (this.showDebugInfo && String.IsNullOrEmpty(diagnosticOutput) == false)
			{
				System.Diagnostics.Debug.Print($"BLEAdapterService.SendToDiagnosticsOutput [{diagnosticLevel.ToString()}], {diagnosticOutput}");
			}

			if (this.DiagnosticLevels.Contains(diagnosticLevel) == false || String.IsNullOrEmpty(diagnosticOutput))
			{
				return;
			}

			// Only keep a <see cref="diagnosticOutputBuilderMaxCapacity"/> length of output in the builder when event output is not wired up
			// Pass the entire output (including past) when the delegate is wired up
			if (this.OnDiagnosticsOutput == null)
            {
	            // With the default of 3000, once the buffer holds 3000 or more characters it is
	            // cleared and restarted with "[condensed]". Only the newest messages are kept.
	            if (this.diagnosticsOutputBuilder.Length >= this.diagnosticOutputBuilderMaxCapacity)
	            {
		            this.diagnosticsOutputBuilder.Clear();
		            this.diagnosticsOutputBuilder.AppendLine("[condensed]");
	            }

	            this.diagnosticsOutputBuilder.AppendLine(diagnosticOutput);
            }
            else
            {
                string output = diagnosticOutput;
	            
	            // The buffered text is sent along with the new message as one event, then cleared.
	            // The first handler call after buffering therefore delivers all the earlier
	            // output.
	            if (this.diagnosticsOutputBuilder.Length > 0)
	            {
		            this.diagnosticsOutputBuilder.AppendLine(diagnosticOutput);
		            output = this.diagnosticsOutputBuilder.ToString();
		            this.diagnosticsOutputBuilder.Clear();
				}

                this.OnDiagnosticsOutput(this, output);
            }
		}

        #endregion
    }
}
