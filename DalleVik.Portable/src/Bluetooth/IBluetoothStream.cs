namespace DalleVik.Portable.Bluetooth
{
    public interface IBluetoothStream
    {
        BTDevice Device { get; }
        ConnectionState State { get; }

        /// <summary>
        /// Synchronously disconnect from a Bluetooth device
        /// </summary>
        /// <returns>Returns true if connected or successfully sent a request for disconnect</returns>
        bool Disconnect();

        /// <summary>
        /// Synchronously write some data to the Bluetooth device
        /// </summary>
        /// <param name="data">Stream to be written to the device</param>
        /// <returns>Returns true iff the command was successful</returns>
        bool Write(byte[] data);
    }
}
