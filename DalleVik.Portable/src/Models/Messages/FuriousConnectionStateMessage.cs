using DalleVik.Portable.Bluetooth;

namespace DalleVik.Portable.Models.Messages
{
    /// <summary>
    /// Settable connection state flag, false until IsConnected is assigned.
    /// </summary>
    public class FuriousConnectionStateMessage
    {
        public FuriousConnectionStateMessage()
        {
        }

        public bool IsConnected { get; set; }
    }
}
