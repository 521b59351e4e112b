/*
 * Base class for a platform Bluetooth LE adapter. Subclasses supply the enabled state, the connect
 * and disconnect calls and the raw start and stop of a low-energy scan. They report back through
 * the protected On... methods, which keep the discovered and connected device lists and raise the
 * public events. Scanning runs as a timed countdown loop guarded by a lock. It first waits for the
 * adapter to become enabled, which OnIsEnabledChanged signals through a shared AutoResetEvent.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Splat;

namespace DalleVik.Portable.BluetoothLE
{

    public abstract class Adapter : IEnableLogger
    {
        protected Adapter()
        {
            DiscoveredDevices = new List<BleDevice>();
            ConnectedDevices = new List<BleDevice>();
        }

        // adapter events
        public event EventHandler<DeviceDiscoveredEventArgs> DeviceDiscovered = delegate {};
        /// <summary>
        /// Each event starts with an empty delegate, so the On... methods raise them without a null
        /// check even when nothing has subscribed.
        /// </summary>
        public event EventHandler<DeviceConnectionEventArgs> DeviceFailedToConnect = delegate{};
        public event EventHandler<DeviceConnectionEventArgs> DeviceConnected = delegate{};
        public event EventHandler<DeviceConnectionEventArgs> DeviceDisconnected = delegate{};
        public event EventHandler<bool> AdapterIsEnabledChanged = delegate{};

        // state events
        private readonly AutoResetEvent stateChanged = new AutoResetEvent(false);

        /// <summary>
        /// Derived from the remaining scan budget, so it turns false once StopScanningForDevices
        /// zeroes it or the countdown runs out.
        /// </summary>
        public bool IsScanning
        {
            get
            {
                return (this.secondsScanning > 0);
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2227")]
        public List<BleDevice> DiscoveredDevices { get; protected set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2227")]
        public List<BleDevice> ConnectedDevices { get; protected set; }

        /// <summary>
        /// Remaining seconds of the current scan, written under mutex by the scan loop and
        /// StopScanningForDevices.
        /// </summary>
        int secondsScanning = 0;
        /// <summary>
        /// Incremented for each newly started scan loop. A loop that finds a different value after
        /// its delay knows a later scan replaced it, and exits.
        /// </summary>
        int scanGeneration = 0;
        object mutex = new object();

        /// <summary>
        /// Waits until the adapter is enabled, then counts down a 120-second budget one second at a
        /// time. Calling it while a scan runs only resets the budget to 120 and returns, leaving
        /// the existing loop in charge. The fresh DiscoveredDevices list still replaces the old
        /// one, so devices get announced again.
        /// </summary>
        public async void StartScanningForDevices()
        {
            await this.WaitForState(true);
            this.DiscoveredDevices = new List<BleDevice>();

            int generation;
            lock (mutex)
            {
                bool wasScanning = this.secondsScanning > 0;
                this.secondsScanning = 120;
                if (wasScanning)
                    return;

                // If a stop and a new start both happen before the old loop wakes, the old loop
                // sees a stale generation and exits instead of counting down alongside this one.
                generation = ++this.scanGeneration;
                this.StartLeScan();
            }

            this.Log().Info("Adapter: Starting a scan for devices.");

            while (this.secondsScanning > 0)
            {
                this.Log().Info("Seconds scanning: " + this.secondsScanning);
                await Task.Delay(1000);

                lock (mutex)
                {
                    if (generation != this.scanGeneration)
                        return;
                    this.secondsScanning--;
                    // With a 120-second budget, the low-energy scan is restarted when the count
                    // reaches 90, 60 and 30. At 0, IsScanning is false, so the loop simply ends.
                    if (this.IsScanning && this.secondsScanning % 30 == 0)
                    {
                        this.Log().Info("BluetoothLEManager: Restarting scan...");
                        this.StopLeScan();
                        this.StartLeScan();
                    }
                }
            }

            this.Log().Info("BluetoothLEManager: Scan timeout has elapsed.");
            this.StopScanningForDevices();
        }

        /// <summary>
        /// Zeroing the budget ends a running loop after its current one-second delay, and that loop
        /// then calls this method once more on its way out.
        /// </summary>
        public void StopScanningForDevices()
        {
            lock (mutex)
            {
                this.Log().Info("Adapter: Stopping the scan for devices.");
                this.secondsScanning = 0;
                this.StopLeScan();
            }
        }

        public abstract bool IsEnabled { get; }

        public abstract void ConnectToDevice(BleDevice device);
        public abstract void DisconnectDevice(BleDevice device);
        protected abstract void StartLeScan();
        protected abstract void StopLeScan();

        /// <summary>
        /// The event is set before the handlers run, so a scan start blocked in WaitForState
        /// rechecks IsEnabled.
        /// </summary>
        protected void OnIsEnabledChanged()
        {
            stateChanged.Set();

            AdapterIsEnabledChanged(this, IsEnabled);
        }

        /// <summary>
        /// Devices whose ID is already in DiscoveredDevices are ignored, so each ID is added and
        /// announced once per list.
        /// </summary>
        protected void OnDeviceDiscovered(BleDevice device)
        {
            var foundDevice = DiscoveredDevices.FirstOrDefault(d => d.ID == device.ID);
            if(foundDevice != null)
                return;

            this.Log().Info("Adapter.OnDeviceDiscovered: " + device.ToString());
            DiscoveredDevices.Add(device);

            DeviceDiscovered(this, new DeviceDiscoveredEventArgs (){Device = device});
        }

        protected void OnDeviceConnected(BleDevice device)
        {
            device.State = ConnectionState.Connected;
            ConnectedDevices.Add(device);

            DeviceConnected(this, new DeviceConnectionEventArgs (){Device = device});
        }

        /// <summary>
        /// Only a device found in ConnectedDevices gets a DeviceDisconnected event. An unknown ID
        /// is logged and nothing is raised.
        /// </summary>
        protected void OnDeviceDisconnected(string deviceId)
        {
            var device = GetConnectedDevice(deviceId);
            if (device != null) {
                device.State = ConnectionState.Disconnected;
                ConnectedDevices.Remove (device);
                DeviceDisconnected (this, new DeviceConnectionEventArgs (){ Device = device });
            } else {
                this.Log().Error("OnDeviceDisconnected--No device found: " + deviceId);
            }

        }

        /// <summary>
        /// The lookup searches ConnectedDevices, so for a device that never connected the event
        /// carries a null Device and only the message.
        /// </summary>
        protected void OnConnectionFailure(string deviceId, string message)
        {
            var device = GetConnectedDevice (deviceId);
            if (device != null)
                device.State = ConnectionState.Disconnected;
            DeviceFailedToConnect(this, new DeviceConnectionEventArgs(){Device = device, ErrorMessage = message});
        }

        private BleDevice GetConnectedDevice(string deviceID)
        {
            return ConnectedDevices.FirstOrDefault(d=> d.ID == deviceID);

        }

        /// <summary>
        /// Each pass blocks a thread-pool thread on the event until a change is signalled, then
        /// rechecks IsEnabled. The AutoResetEvent releases one waiter per Set.
        /// </summary>
        async Task WaitForState(bool enabledState)
        {
            while (this.IsEnabled != enabledState)
                await Task.Run (() => stateChanged.WaitOne());
        }
    }

}
