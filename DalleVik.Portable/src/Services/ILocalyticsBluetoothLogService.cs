/*
 * Contract to log a Bluetooth event with its VIN, firmware version and an optional tag.
 */
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public interface ILocalyticsBluetoothLogService
    {
        Task LogBluetoothEvent(string eventName, string vin, string firmwareVersion, string localyticsTag = null);
    }
}
