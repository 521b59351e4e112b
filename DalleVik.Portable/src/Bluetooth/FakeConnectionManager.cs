using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace DalleVik.Portable.Bluetooth
{
    /// <summary>
    /// Connection manager used for testing or if BleService is not initialized.
    /// </summary>
    public class FakeConnectionManager : IConnectionManager, ITextProtocolConnectionManager, IProxyConnectionManager
    {
        /// <summary>
        /// Connection state and both streams are static, so they are shared by every instance and
        /// persist across tests until reset. Only name is per instance.
        /// </summary>
        private static bool isConnected;
        private BluetoothConnectionName name;

        public event EventHandler<bool> IsConnectedChanged
        {
            // Handlers are discarded, so subscribers are never notified, not even when
            // SetIsConnected changes the state.
            add { }
            remove { }
        }

        public FakeConnectionManager()
        {
        }

        private static MemoryStream outputStream;
        public static MemoryStream OutputStream
        {
            set { outputStream = value; }
        }

        private static MemoryStream inputStream;
        public static MemoryStream InputStream
        {
            set { inputStream = value; }
        }

        /// <summary>
        /// Provides possibility to manually set the state of connection
        /// with Bluetooth device.
        /// </summary>
        /// <param name="connected">New state of connection.</param>
        public static void SetIsConnected(bool connected)
        {
            isConnected = connected;
        }

        /// <summary>
        /// Sets connection name.
        /// </summary>
        /// <param name="name">Name for the connection.</param>
        public void SetName(BluetoothConnectionName name)
        {
            this.name = name;
        }

        /// <summary>
        /// Gets connection name.
        /// </summary>
        /// <returns>Stored connection name.</returns>
        public BluetoothConnectionName GetName()
        {
            return name;
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void SetServiceID(string id)
        {
            //This is intentional, no logic included here.
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void Initialize(List<string> names)
        {
            //This is intentional, no logic included here.
        }

        /// <summary>
        /// Returns memory stream for incoming data. If it wasn't initialized, an empty one is returned.
        /// </summary>
        /// <returns>Memory stream with incoming data.</returns>
        public Stream GetInputStream()
        {
            if (inputStream == null)
            {
                // A new empty stream is returned on every call while unset, so data written to it
                // is lost and reads see nothing.
                return new MemoryStream();
            }

            return inputStream;
        }

        /// <summary>
        /// Returns memory stream for outgoing data. If it wasn't initialized, an empty one is returned.
        /// </summary>
        /// <returns>Memory stream with outgoing data.</returns>
        public Stream GetOutputStream()
        {
            if (outputStream == null)
            {
                // As on the input side, writes go to a throwaway stream while unset.
                return new MemoryStream();
            }

            return outputStream;
        }

        /// <summary>
        /// Returns if the connection with Bluetooth device is established.
        /// By default, the value is false.
        /// </summary>
        /// <returns>True if connected, false if disconnected.</returns>
        public bool IsConnected()
        {
            return isConnected;
        }

        public bool IsDataAvailableOnInputStream()
        {
            // Always reports data available, even when the input stream is empty.
            return true;
        }

        public Task SeekForDeviceAndConnect()
        {
            // Completes immediately and leaves the connection state unchanged.
            return Task.FromResult<object>(null);
        }

        public void Disconnect()
        {
            //This is intentional, no logic included here.
        }
    }
}
