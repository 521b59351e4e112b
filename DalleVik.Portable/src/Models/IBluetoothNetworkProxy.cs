namespace DalleVik.Portable.Models
{
    /// <summary>Relays HTTP over a Bluetooth stream.</summary>
    public interface IBluetoothNetworkProxy
    {
    }
}
