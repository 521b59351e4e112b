/*
 * Declares an enable flag, an asynchronous firmware version query returning a string, and device
 * seek-and-connect.
 */
using System.Threading.Tasks;

namespace DalleVik.Portable.Bluetooth
{
    public interface IGeneralCommunicationController
    {
        bool IsEnabled { get; set; }
        Task<string> GetFirmwareVersion();
        Task SeekForDeviceAndConnect();
    }
}
