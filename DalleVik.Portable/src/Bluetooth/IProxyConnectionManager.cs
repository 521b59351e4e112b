/*
 * Declares a link reached by a device search and connect, with input and output streams, a
 * connected check and a data-available check.
 */
using System.IO;
using System.Threading.Tasks;

namespace DalleVik.Portable.Bluetooth
{
    public interface IProxyConnectionManager
    {
        Task SeekForDeviceAndConnect();
        void Disconnect();
        Stream GetInputStream();
        Stream GetOutputStream();
        bool IsConnected();
        bool IsDataAvailableOnInputStream();
    }
}
