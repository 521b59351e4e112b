/*
 * Implements the callbacks behind the public scan and subscribe methods. Scan results are deduped
 * into ScanResults and routed to the first matching config's callback. Discovered services start
 * characteristic discovery; each characteristic found is recorded and, if a subscription is
 * pending on it, enabled. Enabling attaches the notification stream and an optional wait timer;
 * notifications then update the subscription's timestamp and call its value callback. Helpers
 * format bytes for diagnostics and dispose subscriptions together with their timers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BluetoothLE;
using DalleVik.Portable.Extensions;
using Splat;
using Device = Plugin.BluetoothLE;

namespace DalleVik.Portable.BluetoothLE
{
	public partial class BLEAdapterService : IEnableLogger
	{
		#region properties
		/// <summary>
		/// Null whenever no scan is running; StartScan tests this to decide whether to create a new
		/// scanner.
		/// </summary>
		protected IDisposable bleScanner = null;
		/// <summary>
		/// Holds each device once, in the order found. StopScan walks it to disconnect idle
		/// devices, and StartScan clears it.
		/// </summary>
		public ObservableCollection<IDevice> ScanResults { get; protected set; } = new ObservableCollection<IDevice>();
	    #endregion

		#region Code processors
	    /// <summary>
	    /// Returns true when the merged config gained items, so the caller restarts the scan. If no
	    /// merged config exists yet, one is created and true is always returned.
	    /// </summary>
	    protected virtual bool ProcessNewScanConfig(BLEScanConfig newScanConfig, Action<IDevice> onDeviceFound)
	    {
			var configHasChanged = false;// true when new config is incoming
			    this.PrintDebugOutput($"currentScanConfig={this.currentScanConfig}, newScanConfig.ServiceUuids={newScanConfig.ServiceUuids.Count} is starting. bleScannner={this.bleScanner}, IsScanning={this.BLEAdapter.IsScanning}");
				// New config to scan with: find most recent config (if it exists) to remove its contents from consideration
			    if (newScanConfig != null)
			    {
				    // A config with the same Id replaces the earlier one. The earlier config's
				    // items are removed from the merged set first, so removed items stop being
				    // scanned for.
				    var configsWithSearchableItem = this.configuredScans.FirstOrDefault(a => a.Key.Id == newScanConfig.Id);
				    if (configsWithSearchableItem.Key != null)
				    {
					    if (this.currentScanConfig != null)
					    {
						    this.currentScanConfig.RemoveSearchableConfig(configsWithSearchableItem.Key);
					    }
						this.configuredScans.Remove(configsWithSearchableItem.Key);
				    }

					this.configuredScans.Add(newScanConfig, onDeviceFound);
				}

				if (this.currentScanConfig != null)
			    {
				    // For example, with A already merged, adding a config holding only A yields
				    // nothing new, so the scan keeps running. Adding B yields items and forces a
				    // restart.
				    configHasChanged = this.currentScanConfig.AddSearchableConfig(newScanConfig).Any();
			    }
			    else
			    {
				    this.currentScanConfig = new BLEScanConfig();
				    this.currentScanConfig.AddSearchableConfig(newScanConfig);
				    configHasChanged = true;
				    this.PrintDebugOutput($"no existing config found; scanning for '{this.currentScanConfig.ServiceUuids.Count}' actions from incoming config.");
			    }
			this.PrintDebugOutput($"completed config update: scanning for '{this.configuredScans.Count}' service identifiers. configHasChanged={configHasChanged}");

            return configHasChanged;
	    }

	    /// <summary>
	    /// The mutex is held only while ScanResults and configuredScans are read. The matching
	    /// callback runs after release, so callbacks that call StopScan, as GetKnownDevice's does,
	    /// can take the mutex.
	    /// </summary>
	    protected virtual void ProcessScanResult(IDevice scanResult)
	    {
		    var foundDevice = scanResult;
		    var deviceUuid = foundDevice.Uuid.ToString();
		    // A device matches a config through either its UUID string or its advertised name.
		    var searchableConfigIds = new List<string>() { deviceUuid, foundDevice.Name };

		    this.PrintDebugOutput($"starting for deviceUuid: {deviceUuid}");

		    Action<IDevice> actionPerformedOnFoundDevice = null;
		    bool fLocked = false;
			try
			{
				mutex.Wait();
				fLocked = true;
				// Bluetooth will periodically send the same device multiple results: ignore additional results
			    if (this.ScanResults.Any(a => a.Uuid.ToString() == deviceUuid) == false)
			    {
				    this.PrintDebugOutput($"device {foundDevice.Name} found with deviceUuid: {deviceUuid}");
				    // A device is added before any match is found, so a device that matches no
				    // config is still recorded and later ignored as a duplicate.
				    this.ScanResults.Add(scanResult);
				    foreach (var searchConfig in this.configuredScans)
				    {
					    // Only the first matching config in dictionary order wins; any other
					    // config that also matches this device gets no callback.
					    if (searchConfig.Key.ContainsOneOrMoreSearchableItems(searchableConfigIds))
					    {
						    actionPerformedOnFoundDevice = searchConfig.Value;
						    this.PrintDebugOutput($"deviceUuid={deviceUuid}, deviceName={foundDevice.Name}): matching configured scan found.");
						    // The 1st configured scan that has matched a search filter: stop cycle through rest of the scan configs
						    break;
					    }
				    }
			    }
		    }
		    catch (Exception e)
		    {
			    this.Log().Error(e,
				    $"Failed to process BLE scan result for deviceUUID='{deviceUuid}'.");
		    }
		    finally
		    {
			    if (fLocked)
			    {
				    mutex.Release();
			    }
		    }

		    if (actionPerformedOnFoundDevice != null)
		    {
			    this.PrintDebugOutput($"invoking the subscribed action for the found device Uuid={deviceUuid}, Name={foundDevice.Name}");
			    // An exception thrown by the callback is not caught here and propagates into the
			    // scanner's subscription.
			    actionPerformedOnFoundDevice(foundDevice);
			}
		    else
		    {
			    this.PrintDebugOutput($"no specific subscribed-action found for device Uuid={deviceUuid}, Name={foundDevice.Name}");
		    }

		    this.PrintDebugOutput($"has completed for deviceUuid: {deviceUuid}");
	    }

	    /// <summary>
	    /// Starts characteristic discovery for each service. The subscription is stored under the
	    /// service UUID, so a repeat discovery of the same service disposes the earlier one first.
	    /// </summary>
	    protected virtual void ProcessDiscoveredService(IGattService service)
		{
			var deviceUuid = service.Device.Uuid.ToString();
			var serviceUuid = service.Uuid.ToString();

			this.PrintDebugOutput($"has discovered a Service with UUID: {service.Uuid}");
			
			mutexServices.Wait();
			try
			{
				if (this.bleCharacteristicsServices.ContainsKey(serviceUuid))
				{
					this.bleCharacteristicsServices[serviceUuid].Dispose();
				}

				// Keyed by service UUID without the device. Two devices exposing the same service
				// share one slot, and the later one replaces the earlier subscription.
				this.bleCharacteristicsServices[serviceUuid] = service.DiscoverCharacteristics()
					.Subscribe(this.ProcessDiscoveredCharacteristic);
			}
			catch (Exception e)
			{
				if (System.Diagnostics.Debugger.IsAttached)
				{
					PrintDebugOutput($"{e.Message}");
					System.Diagnostics.Debugger.Break();
				}
			}
		    finally
		    {
				mutexServices.Release();
			}
        }


		/// <summary>
		/// Records the characteristic under its device-qualified key and looks for a subscription
		/// already registered on it.
		/// </summary>
		protected virtual void ProcessDiscoveredCharacteristic(IGattCharacteristic characteristic)
		{
			var serviceUuid = characteristic.Uuid.ToString();
			var bleDeviceUuid = characteristic.Service.Device.Uuid.ToString();
			var characteristicServiceUuid = characteristic.Service.Uuid.ToString();
			var characteristicKey = $"{bleDeviceUuid}.{characteristic.Uuid}";
			this.PrintDebugOutput($"ID: {serviceUuid}");
            
            BLESubscriptionParameter subscriptionParameter = null;

            mutexCharacteristics.Wait();
			try
			{
                // The first instance stored for a key is kept; later discoveries of the same
                // characteristic do not replace it.
                if (this.deviceCharacteristics.ContainsKey(characteristicKey) == false)
                {
                    this.deviceCharacteristics.Add(characteristicKey, characteristic);
                }
            
                if (this.characteristicSubscriptions.Any(a => a.Key.Key == characteristicKey))
                {
                    var subscription = this.characteristicSubscriptions.FirstOrDefault(a => a.Key.Key == characteristicKey);
                    subscriptionParameter = subscription.Key;
                }
            }
			catch (Exception e)
			{
			    if (System.Diagnostics.Debugger.IsAttached)
			    {
				    PrintDebugOutput($"{e.Message}");
                    System.Diagnostics.Debugger.Break();
				}
			}
			finally
			{
			    mutexCharacteristics.Release();
			}
			
			// Only attach the subscription if there are active subscriptions and notification notifications are not currently active
			// If notifications are already active (server is pings while discovering characteristics again) subscription will be enabled on a different hook
			if (subscriptionParameter != null && characteristic.IsNotifying == false)
			{
				this.PrintDebugOutput($"Characteristic has active Subscription - attempting to enable notifications. characteristic.Uuid={serviceUuid}, ServiceUuid={characteristic.Service.Uuid}, Status={this.BLEAdapter.Status}");
				// Started without waiting, so this callback returns at once; a failure inside the
				// enable does not reach this method.
				this.EnableSubcriptionForCharacteristic(characteristic, subscriptionParameter).Forget();
			}
		}

		/// <summary>
		/// Replaces whatever entry holds this key with the parameter and a live notification
		/// stream, then enables notifications on the characteristic. It can also start a timer that
		/// calls WaitTimeoutAction when notifications stop arriving.
		/// </summary>
		protected virtual async Task<bool> EnableSubcriptionForCharacteristic(IGattCharacteristic characteristic, BLESubscriptionParameter subscriptionParameter)
		{
			var device = characteristic.Service.Device;
			var characteristicKey = $"{device.Uuid}.{characteristic.Uuid}";
			this.PrintDebugOutput($"is starting: characteristicKey={characteristicKey}, IsDeviceConnected={characteristic.Service.Device.IsConnected()}");

			bool fLocked = false;
			try
			{
				fLocked = await mutex.WaitAsync();

				// The notification stream is attached before notifications are enabled, so the
				// first notification is not missed.
				var subscription = characteristic.WhenNotificationReceived()
												 .Subscribe(notify => this.ProcessNotificationReceived(notify));

				// If a subscription on the incoming key already exists, remove it and replace it with incoming parameter
				if (this.characteristicSubscriptions.Any(a => a.Key.Key == characteristicKey))
				{
					var existingSubscription = this.characteristicSubscriptions.FirstOrDefault(a => a.Key.Key == characteristicKey);
					if (existingSubscription.Key != null)
					{
						this.PrintDebugOutput($"A subscription already exists for characteristic identifier '{characteristic.Uuid}'. Disposing of it to replace with incoming value.");
						// The same reference means this is the pending entry for the parameter.
						// Only its stream and timer are disposed, so the parameter itself stays
						// usable when it is added back below.
						if (ReferenceEquals(existingSubscription.Key, subscriptionParameter))
						{
							existingSubscription.Value?.Dispose();
							subscriptionParameter.WaitTimer?.Dispose();
							subscriptionParameter.WaitTimer = null;
							this.characteristicSubscriptions.Remove(subscriptionParameter);
						}
						else
						{
							// A different parameter on the same key is disposed completely by the
							// helper.
							this.RemoveSubscriptionFromDictionaryAndStopTimer(existingSubscription);
						}
					}
				}

                this.characteristicSubscriptions.Add(subscriptionParameter, subscription);
            

            // This is awaited while the lock is still held, so other subscription changes wait
            // until the enable finishes.
            await characteristic.EnableNotifications();
			}
			catch (NullReferenceException e)
			{
                this.Log().Error(e);
                this.PrintDebugOutput($"Error: Notifications could not be enabled for the specified characteristic. Adapter Status: {this.BLEAdapter.Status}");
				// The exception is rethrown after logging, so callers such as
				// SubscribeToCharacteristicValue see the failure.
				throw;
			}
			finally
			{
				if (fLocked)
				{
					mutex.Release();
				}
			}

			var hasWaitTimeoutSpecfied = subscriptionParameter.WaitTimeout != null;
			if (hasWaitTimeoutSpecfied // No timeout specified at all: in which case no timeout will ever be threshed out - no timer before necessary
				&& subscriptionParameter.WaitTimeout != TimeSpan.MinValue // Timespan min value specified = min time before wait timeout e.g. in the event of a timeout send an update to the ui layer
				&& subscriptionParameter.WaitTimeoutAction != null) // Need to do something if the timeout occurs
			{
				// The first tick comes after WaitTimeoutInSeconds, then repeats every WaitTimeout.
				// The timer state is the parameter itself.
				subscriptionParameter.WaitTimer = new System.Threading.Timer((a) =>
				{
					var bleParameter = a as BLESubscriptionParameter;
					var dateNotificationWasReceived = subscriptionParameter.LastNotificationReceived;
					// For example, with WaitTimeout at 5 s and the last notification at 0 s, the
					// ticks come at 2 s (no action), then 7 s (action, since 0+5 <= 7). The action
					// repeats every tick until a new notification moves the timestamp forward.
					if (dateNotificationWasReceived + subscriptionParameter.WaitTimeout.Value <= DateTime.Now)
						subscriptionParameter.WaitTimeoutAction(bleParameter);
				}, subscriptionParameter,
					new TimeSpan(0, 0, 0, this.WaitTimeoutInSeconds), subscriptionParameter.WaitTimeout.Value);
			}

			this.PrintDebugOutput($"has completed. characteristicKey: {characteristicKey}");
			return true;
		}

		protected virtual Task ProcessNotificationReceived(CharacteristicGattResult notify)
		{
			// Matched by characteristic UUID alone. If two devices expose the same characteristic,
			// the first subscription in the map receives both devices' data.
			var notification = this.characteristicSubscriptions.FirstOrDefault(a => a.Key.CharacteristicUuid == notify.Characteristic.Uuid);

			// FirstOrDefault returns the default pair when nothing matches, so this comparison
			// detects "no subscription".
			if (notification.Equals(default(KeyValuePair<BLESubscriptionParameter, IDisposable>)))
			{
				this.PrintDebugOutput($"WARNING: No Subscription was found for the Characteristic '{notify.Characteristic.Uuid}'.");
				return Task.CompletedTask;
			}

			var characteristic = notify.Characteristic;
			var device = characteristic.Service.Device;

			this.PrintDebugOutput(
				$"{notify.Characteristic.Service.Device.Name} sent a notification via Characteristic {notify.Characteristic.Uuid}",
				includeClassName: true);
			this.PrintDebugOutput($"Data: {Environment.NewLine}{this.ParseDiagnostics(notify.Data)}");

			var subscriptionParameter = notification.Key;
			// This timestamp is what the wait timer compares against, so every notification delays
			// the timeout.
			subscriptionParameter.LastNotificationReceived = DateTime.Now;
			subscriptionParameter.OnValueChanged?.Invoke(device.Uuid.ToString(), notify.Data);
			return Task.CompletedTask;
        }


	    /// <summary>
	    /// Validates the characteristic, the payload and the write mode, then writes. Every early
	    /// exit returns null, and the method also returns null after a write, because the result
	    /// array is never assigned here.
	    /// </summary>
	    protected virtual async Task<byte[]> SendCommandToCharacteristic(string deviceUuid, string characteristicUuid, byte[] commandValue, Action<byte[]> responseAction = null)
        {
            byte[] resultBytes = null;
            var deviceCharacteristicKey = $"{deviceUuid}.{characteristicUuid}";
            IGattCharacteristic characteristic = null;

            // Parameter validation
            bool expectResponse = responseAction != null;
            this.PrintDebugOutput($"Device {deviceUuid} is sending a command to Characteristic {characteristicUuid}");
            // Uses the same "deviceUuid.characteristicUuid" key as discovery, so a characteristic
            // must have been discovered before any command can reach it.
            if (this.deviceCharacteristics.ContainsKey(deviceCharacteristicKey) == false)
            {
	            var result = $"Characteristic identifier '{deviceCharacteristicKey}' not found by scan.";
                Splat.LogHost.Default.Warn(result);
	            this.PrintDebugOutput(result);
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
            // An empty array is rejected the same way as null.
            if (commandValue == null || commandValue.Length == 0)
            {
	            var result = "The commandValue parameter is required.";
                Splat.LogHost.Default.Error(result);
	            this.PrintDebugOutput(result);
                return resultBytes;
            }

            // Passing responseAction chooses write with response; leaving it null chooses write
            // without response. Each mode needs the matching capability.
            if (expectResponse && characteristic.CanWriteWithResponse() == false)
            {
	            var result =
		            $"Characteristic identifier '{characteristicUuid}' does not support write with response.";
	            Splat.LogHost.Default.Error(result);
	            this.PrintDebugOutput(result);
                return resultBytes;
            }
            if (expectResponse == false && characteristic.CanWriteWithoutResponse() == false)
            {
	            var result =
		            $"Characteristic identifier '{characteristicUuid}' does not support write without response.";
	            Splat.LogHost.Default.Error(result);
	            this.PrintDebugOutput(result);
                return resultBytes;
            }
            
            // Now send the command
            try
            {
                if (expectResponse)
                {
                    // This subscription is not awaited. The method returns before the response
                    // arrives, and write errors go to the error handler, not the catch below.
                    characteristic.Write(commandValue)
                        .Subscribe((notify) =>
                        {
                            responseAction?.Invoke(notify.Data);

                            var stringBuilder = new StringBuilder();
                            stringBuilder.AppendLine($"Command sent to Characteristic has received a response:{Environment.NewLine}{characteristicUuid}{Environment.NewLine}");
                            stringBuilder.AppendLine(this.ParseDiagnostics(notify.Data));
                            
                            this.PrintDebugOutput(stringBuilder.ToString());
                        }, ex =>
                        {
                            this.Log().Error(ex);
                            this.PrintDebugOutput($"{ex.Message}");
                        });
                }
                else
                {
                    await characteristic.WriteWithoutResponse(commandValue);
                }
            }
            catch (Exception e)
            {
                this.Log().Error(e);
                this.PrintDebugOutput($"{e.Message}");
            }

            // This summary always dumps resultBytes, which is null here, so it prints "(null)".
            var resultStringBuilder = new StringBuilder();
            resultStringBuilder.AppendLine($"Device {deviceUuid} command has been sent. {Environment.NewLine}Result:{Environment.NewLine}");
            resultStringBuilder.AppendLine(this.ParseDiagnostics(resultBytes));

			var debugResultString = resultStringBuilder.ToString();
			this.PrintDebugOutput($"{debugResultString}");
			return resultBytes;
        }
		#endregion

		#region Code Helpers
		/// <summary>
		/// Starts with a timestamp line, then prints one line per byte in uppercase hex without
		/// padding. For example, { 10, 255 } prints [0] 'A' and [1] 'FF'; empty and null arrays
		/// print "(empty)" and "(null)".
		/// </summary>
		private string ParseDiagnostics(byte[] byteArray)
		{
			var diagnosticStringBuilder = new StringBuilder();
			diagnosticStringBuilder.AppendLine($"{DateTime.Now} BLEAdapterService.{nameof(this.ParseDiagnostics)}()");

			if (byteArray == null || byteArray.Length == 0)
			{
				var data = byteArray?.Length == 0 ? "empty" : "null";
				diagnosticStringBuilder.AppendLine($"  ({data})");
			}
			else
			{
				for (int i = 0; i < byteArray.Length; i++)
				{
					diagnosticStringBuilder.AppendLine($"  [{i}]  -  '{byteArray[i].ToString("X")}'");
				}
			}

			return diagnosticStringBuilder.ToString();
		}

		/// <summary>
		/// Writes nothing unless showDebugInfo is true. The caller's member name is added only when
		/// includeClassName is set.
		/// </summary>
		private void PrintDebugOutput(string message, bool includeClassName = false, [CallerMemberName] string caller = null)
		{
			if (this.showDebugInfo == false)
			{
				return;
			}

			var includedClassName = includeClassName ? $"BLEAdapterService.{caller}" : "";
			System.Diagnostics.Debug.WriteLine($"{includedClassName} {message}");
        }

		#endregion

		#region Code cleaners
		/// <summary>
		/// StopScan uses this to keep connected devices that still have any subscription.
		/// </summary>
		protected virtual bool HasActiveSubscription(IDevice device)
		{
			return this.characteristicSubscriptions.Any(a => a.Key.DeviceUuid == device.Uuid);
		}

	    /// <summary>
	    /// Clears the field as well, so StartScan sees no scanner and creates a new one.
	    /// </summary>
	    protected void DisposeBLEAdapter()
	    {
		    if (this.bleScanner != null)
		    {
			    this.bleScanner.Dispose();
			    this.bleScanner = null;
		    }
	    }

        /// <summary>
        /// Removes every subscription whose key matches. Any exception is logged and swallowed, so
        /// callers continue even if a removal fails.
        /// </summary>
        private void RemoveSubscriptionFromDictionaryAndStopTimer(string bleSubscriptionParameterKey)
        {
            try
            {
                // Materialised first, because the loop below removes entries from the map being
                // searched.
                var items = this.characteristicSubscriptions.Where(cs => cs.Key.Key == bleSubscriptionParameterKey).ToList();
                var subscriptionItemsToRemove = new List<KeyValuePair<BLESubscriptionParameter, IDisposable>?>();
                if (items != null && items.Any())
                {
	                foreach (var item in items)
	                {
		                subscriptionItemsToRemove.Add(item);
	                }
                }

                foreach (var toRemove in subscriptionItemsToRemove)
                {
	                this.RemoveSubscriptionFromDictionaryAndStopTimer(toRemove);
                }
            }
            catch (Exception e)
			{
				this.Log().Error(e, $"Failed to remove subscription '{bleSubscriptionParameterKey}' from dictionary and stop timer.");
			}
        }
        /// <summary>
        /// Tears down one subscription completely: its wait timer, the parameter, its notification
        /// stream, and finally its map entry. A null pair is ignored.
        /// </summary>
        private void RemoveSubscriptionFromDictionaryAndStopTimer(KeyValuePair<BLESubscriptionParameter, IDisposable>? existingSubscription)
        {
	        if (existingSubscription.HasValue)
			{
				this.PrintDebugOutput($"characteristicSubscriptions dictionary has {this.characteristicSubscriptions.Count} items");
				var subscriptionParameter = existingSubscription.Value.Key;
				var characteristicAction = existingSubscription.Value.Value;
				
				this.PrintDebugOutput($"Dispose of existing BLESubscriptionParameter object {subscriptionParameter.HashCodeID}, created at {subscriptionParameter.CreatedDate}");

				// The timer is stopped first so that it cannot fire WaitTimeoutAction for a
				// subscription that is being removed.
				if (subscriptionParameter.WaitTimer != null)
				{
					subscriptionParameter.WaitTimer.Dispose();
					// Setting this null to ensure it releases from memory
					subscriptionParameter.WaitTimer = null;
				}

				subscriptionParameter?.Dispose();
				characteristicAction?.Dispose();
				// The entry is removed after disposal, so lookups by key no longer find this
				// subscription.
				this.characteristicSubscriptions.Remove(subscriptionParameter);
				
				this.PrintDebugOutput($"characteristicSubscriptions dictionary now has {this.characteristicSubscriptions.Count} items");

			}
		}

        #endregion
    }
}
