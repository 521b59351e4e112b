using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.Bluetooth
{
	/// <summary>
	/// Tracks one stream per device Id. An entry whose stream reports Disconnected is dropped on
	/// the next lookup, after which callers see that device as unknown.
	/// </summary>
	public abstract class BluetoothService : IBluetoothService
	{
        private Dictionary<string, IBluetoothStream> deviceToStream = new Dictionary<string, IBluetoothStream>();

        /// <summary>
        /// Asynchronously discover the Bluetooth devices.
        /// </summary>
        /// <returns>List of Bluetooth devices.</returns>
        public abstract Task<BTDevice[]> GetDevices();
        /// <summary>
        /// Enable Bluetooth if it isn't already enabled.
        /// </summary>
		public abstract bool EnableBluetooth();
        /// <summary>
        /// Disable Bluetooth.
        /// </summary>
		public abstract bool DisableBluetooth();

        /// <summary>
        /// Indicates whether Bluetooth is currently enabled or disabled.
        /// </summary>
        /// <returns>True if enabled, false if disabled.</returns>
		public abstract Task<bool> GetIsEnabled();

        /// <summary>
        /// Connects to a Bluetooth device.
        /// </summary>
        /// <param name="device">Bluetooth device to connect to.</param>
        /// <param name="handler">Bluetooth handler object used for communication.</param>
		public void Connect(BTDevice device, IBluetoothHandler handler)
		{
			IBluetoothStream stream = GetConnectionStream(device, handler);
			// A second Connect for the same Id replaces the stored stream without disconnecting
			// the previous one. A null device or null Id throws here.
			deviceToStream[device.Id] = stream;
		}

        /// <summary>
        /// Abstract method that returns a Bluetooth stream based on a Bluetooth device and a Bluetooth handler.
        /// </summary>
		protected abstract IBluetoothStream GetConnectionStream(BTDevice device, IBluetoothHandler handler);

        /// <summary>
        /// Disconnects from a specified Bluetooth device.
        /// </summary>
        /// <param name="device">Bluetooth device from which to disconnect.</param>
		public bool Disconnect(BTDevice device)
		{
			// Disconnect leaves the entry in the map. It is removed the next time a lookup finds
			// it Disconnected.
			IBluetoothStream stream = GetBluetoothStream(device);

			if (stream == null)
				return false;

			return stream.Disconnect();
		}

        /// <summary>
        /// Writes a data to a specified Bluetooth device.
        /// </summary>
        /// <param name="device">Bluetooth device to which to write data.</param>
        /// <param name="data">Data to write to a Bluetooth device.</param>
        /// <returns>Returns true if sent succesfully, false if sending unsuccesfull.</returns>
		public bool Write(BTDevice device, byte[] data)
		{
			IBluetoothStream stream = GetBluetoothStream(device);

			if (stream == null)
				return false;

			return stream.Write(data);
		}

        /// <summary>
        /// Gets status of connection with the Bluetooth device.
        /// </summary>
        /// <param name="device">Device from which we want to know the status of connection.</param>
        /// <returns>Current connection status.</returns>
		public ConnectionState GetConnectionStatus(BTDevice device)
		{
			IBluetoothStream stream = GetBluetoothStream(device);

			if (stream == null)
				return ConnectionState.Disconnected;

			return stream.State;
		}

		private IBluetoothStream GetBluetoothStream(BTDevice device)
		{
			// A null device or Id is treated as not connected rather than throwing.
			if (device == null || device.Id == null) 
				return null;

            if (deviceToStream.ContainsKey(device.Id))
            {
                var stream = deviceToStream[device.Id];
                // This is the only place entries leave the map.
                if (stream.State == ConnectionState.Disconnected)
                {
                    deviceToStream.Remove(device.Id);
                    return null;
                }
                else
                {
                    return stream;
                }
            }
            else
            {
                return null;
            }
		}
	}
}
