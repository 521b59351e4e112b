/*
 * Declares the members shared by the 2017 handlers: an enable flag, connection state, connecting,
 * reading the VIN and refreshing a keepalive. The group ride, off-road and on-road handler
 * interfaces extend it.
 */
using System.Threading.Tasks;

namespace DalleVik.Portable.Ivi.Dortabex.V2017
{
    public interface IDortabex2017IviHandlerBase
    {
        bool IsEnabled { get; set; }
        bool IsConnected { get; }

        Task SeekForDeviceAndConnect();
        Task<string> GetVehicleVIN();
        Task<bool> UpdateKeepalive();
    }
}
