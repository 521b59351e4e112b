using System.Reactive.Threading.Tasks;
using DalleVik.Portable.BluetoothLink;
using System.Reactive;
using DalleVik.Portable.Pages;
using Newtonsoft.Json.Linq;
using Splat;

namespace DalleVik.Portable.PageModels
{
    // This page model is for electric vehicle owners who are not linked.
    public class ElectricVehicleLinkValuePropPageModel : PageModelBase
    {
        // The data handler takes care of all the bluetooth connection and data collection
        ILinkDataHandler linkDataHandler;

        // Command for the button that opens the connect link page
        public CommandEx OpenConnectLinkPage
        {
            // Each read builds a new CommandEx, so the binding gets a fresh instance; command
            // state is not shared between reads.
            get
            {
                var command = new CommandEx(() =>
                {
                    // Navigation is by page model type; the matching page is found from it.
                    NavigateTo<ElectricVehicleConnectLinkPageModel>();
                }, "OpenConnectLinkPage");
                return command;
            }
        }

        // Command for the learn more button, opens the link web page
        public CommandEx NavigateToUrlCommand
        {
            get
            {
                // The second argument names the command and matches the property name used by the
                // binding.
                var command = new CommandEx(() => NavigateToExternalUri("https://www.vehiclelink.example/en-us/link"),
                    "NavigateToUrlCommand");
                return command;
            }
        }

        public ElectricVehicleLinkValuePropPageModel(ILinkDataHandler linkDataHandler) 
        {
            this.linkDataHandler = linkDataHandler;
        }

        // Connect to the Bluetooth module if it is not connected
        public void AttemptLinkConnection()
        {
            // Same guard as the not compatible page model: Connect is only called while the
            // handler reports no connection.
            if (!linkDataHandler.IsConnected)
            {
                linkDataHandler.Connect();
            }
        }
    }
}
