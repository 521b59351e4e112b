using DalleVik.Portable.Ivi.Dortabex.V2016;

namespace DalleVik.Portable.BluetoothFurious
{
    /// <summary>
    /// One message read off the link: its type, its decoded body and its length on the wire, header included.
    /// </summary>
    public class FuriousPacket
    {
        public MessageTypes Type { get; set; }
        public object Argument { get; set; }
        public int Length { get; set; }
    }
}
