/*
 * Keeps one stream per device Id, made by a subclass's GetConnectionStream, and sends disconnect,
 * write and status calls to it. A stream whose state reads Disconnected is dropped the next time
 * it is looked up.
 */
using DalleVik.Portable.Bluetooth;
using System.Collections.Generic;

namespace DalleVik.Portable.BluetoothLink
{
    public abstract class BluetoothService
    {
        private Dictionary<string, IBluetoothStream> deviceToStream = new Dictionary<string, IBluetoothStream>();

        protected BluetoothService()
        {
        }

        public abstract BTDevice[] GetDevices();

        public void Connect(BTDevice device, IBluetoothHandler handler)
        {
            // Connecting again with the same Id replaces the stored stream.
            var stream = GetConnectionStream(device, handler);
            deviceToStream[device.Id] = stream;
        }

        public bool Disconnect(BTDevice device)
        {
            var stream = GetConnection(device);
            // Returns false when there is no stored live stream. Disconnect leaves the entry in
            // the map, so a later lookup removes it once its state reads Disconnected.
            return stream == null ? false : stream.Disconnect();
        }

        public bool Write(BTDevice device, byte[] data)
        {
            var stream = GetConnection(device);
            return stream == null ? false : stream.Write(data);
        }

        public ConnectionState GetConnectionStatus(BTDevice device)
        {
            var stream = GetConnection(device);
            return stream == null ? ConnectionState.Disconnected
                : stream.State;
        }

        protected abstract IBluetoothStream GetConnectionStream(BTDevice device, IBluetoothHandler handler);

        /// <summary>
        /// Returns null for a null device or Id, an unknown Id, or a stream already disconnected,
        /// and in that last case also evicts it.
        /// </summary>
        private IBluetoothStream GetConnection(BTDevice device)
        {
            if (device == null || device.Id == null)
                return null;

            IBluetoothStream stream;

            if (!deviceToStream.TryGetValue(device.Id, out stream))
                return null;

            if (stream.State == ConnectionState.Disconnected)
            {
                // Throw away stream if it doesn't work
                deviceToStream.Remove(device.Id);
                return null;
            }

            return stream;
        }
    }
}
