using System.ComponentModel;
using System.Threading.Tasks;

namespace DalleVik.Portable.Ivi.Polaris
{
    /// <summary>
    /// The Polaris display's adapter: it never finds a display here, so it stays disconnected and has no VIN.
    /// </summary>
    public class PolarisIviAdapter : IPolarisIviAdapter
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public bool IsConnected => false;
        public string DisplayVin => null;
        public string LogTag => nameof(PolarisIviAdapter);
        public Task SeekForDeviceAndConnect() => Task.CompletedTask;
    }
}
