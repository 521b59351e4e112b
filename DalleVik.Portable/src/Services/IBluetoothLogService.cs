/*
 * Records a named Bluetooth event together with a VIN and a firmware version.
 */
namespace DalleVik.Portable.Services
{
    using System.Threading.Tasks;

    public interface IBluetoothLogService
    {
        Task LogBluetoothEvent(string eventName, string vin, string firmwareVersion);
    }
}
