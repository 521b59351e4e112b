using DalleVik.Portable.BluetoothLink;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// The Battery tab (GEM) of a signed-in user without a vehicle: connecting the link module to a compatible vehicle.
    /// </summary>
    public class ElectricVehicleAddCompatibleVehiclePageModel : PageModelBase
    {
        readonly ILinkDataHandler linkDataHandler;

        public ElectricVehicleAddCompatibleVehiclePageModel(ILinkDataHandler linkDataHandler)
        {
            this.linkDataHandler = linkDataHandler;
        }

        public CommandEx OpenConnectLinkPage => new CommandEx(() => NavigateTo<ElectricVehicleConnectLinkPageModel>(), "OpenConnectLinkPage");
    }
}
