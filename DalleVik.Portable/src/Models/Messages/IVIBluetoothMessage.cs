/*
 * Mutable pair of a Bluetooth event type and connection name.
 */
using DalleVik.Portable.Bluetooth;

namespace DalleVik.Portable.Models.Messages
{
    public class IVIBluetoothMessage
    {
        public BluetoothEventType EventType { get; set; }

        public BluetoothConnectionName Name { get; set; }
    }
}
