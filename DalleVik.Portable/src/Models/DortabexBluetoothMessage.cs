namespace DalleVik.Portable.Models
{
    /// <summary>Published when the Dortabex IVI's Bluetooth and connection state is known.</summary>
    public class DortabexBluetoothMessage
    {
        public bool IsBluetoothOn { get; set; }

        public bool IsConnectedToIVI { get; set; }
    }
}
