using System.Reactive.Threading.Tasks;
using System.Reactive;
using DalleVik.Portable.BluetoothLink;
using DalleVik.Portable.Pages;
using Newtonsoft.Json.Linq;
using Splat;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Page model for the not compatible page; it only exposes the connection attempt.
    /// </summary>
    public class ElectricVehicleNotCompatiblePageModel : PageModelBase
    {
        // The data handler takes care of all the bluetooth connection and data collection
        ILinkDataHandler linkDataHandler;

        public ElectricVehicleNotCompatiblePageModel(ILinkDataHandler linkDataHandler)
        {
            this.linkDataHandler = linkDataHandler;
        }

        // Connect to the Bluetooth module if it is not connected
        public void AttemptLinkConnection()
        {
            // Skipping Connect when already connected avoids restarting a live connection each
            // time the page appears.
            if (!linkDataHandler.IsConnected)
            {
                linkDataHandler.Connect();
            }
        }
    }
}
