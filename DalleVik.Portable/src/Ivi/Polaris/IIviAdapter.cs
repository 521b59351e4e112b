using System.ComponentModel;
using System.Threading.Tasks;

namespace DalleVik.Portable.Ivi.Polaris
{
    /// <summary>
    /// A vehicle display connection; PropertyChanged tells of IsConnected and DisplayVin.
    /// </summary>
    public interface IIviAdapter : INotifyPropertyChanged
    {
        bool IsConnected { get; }
        string DisplayVin { get; }
        string LogTag { get; }
        Task SeekForDeviceAndConnect();
    }

    public interface IPolarisIviAdapter : IIviAdapter
    {
    }
}
