namespace DalleVik.Portable.BluetoothLE
{
    /// <summary>
    /// A service a Bluetooth LE device offers.
    /// </summary>
    public interface IService
    {
    }
}
