/*
 * The Bluetooth connection changes carried in messages: connect or disconnect.
 */
namespace DalleVik.Portable.Models.Messages
{
    public enum BluetoothEventType
    {
        Connect,
        Disconnect
    }
}
