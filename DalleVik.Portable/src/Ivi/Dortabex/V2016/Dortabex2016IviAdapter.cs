using System.ComponentModel;
using System.Threading.Tasks;

namespace DalleVik.Portable.Ivi.Dortabex.V2016
{
    /// <summary>
    /// The 2016 display handler as an IVI adapter: each handler state change is announced as a connection change.
    /// </summary>
    public class Dortabex2016IviAdapter : IDortabex2016IviAdapter
    {
        private readonly IDortabex2016IviHandler handler;

        public event PropertyChangedEventHandler PropertyChanged;

        public Dortabex2016IviAdapter(IDortabex2016IviHandler handler)
        {
            this.handler = handler;
            handler.StateChanged += (s, e) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsConnected)));
        }

        public bool IsConnected => handler.IsConnected;
        public string DisplayVin => null;
        public string LogTag => nameof(Dortabex2016IviAdapter);
        public Task SeekForDeviceAndConnect() => handler.SeekForDeviceAndConnect();
    }
}
