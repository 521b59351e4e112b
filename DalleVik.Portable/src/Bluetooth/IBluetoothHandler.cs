/*
 * Callbacks passed to IBluetoothService.Connect for connect failure, connection state changes and
 * received bytes.
 */
namespace DalleVik.Portable.Bluetooth
{
    public interface IBluetoothHandler
    {
        void OnConnectFailure();
        void StatusChangedHandler(ConnectionState newState, ConnectionState oldState);
        void OnRead(byte[] data);
    }
}
