namespace DalleVik.Portable.BluetoothLink
{
    /// <summary>
    /// Callbacks of one Bluetooth link connection: failure, state changes with new and old values, and received bytes.
    /// </summary>
    public interface IBluetoothHandler
    {
        void OnConnectFailure();
        void OnStatusChanged(ConnectionState newState, ConnectionState oldState);
        void OnRead(byte[] data);
    }
}
