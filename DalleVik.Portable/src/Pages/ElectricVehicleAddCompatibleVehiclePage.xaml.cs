using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    /// <summary>
    /// The Battery tab (GEM) of a signed-in user without a vehicle; its button opens the page on connecting the link.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ElectricVehicleAddCompatibleVehiclePage : PageBase
    {
        public ElectricVehicleAddCompatibleVehiclePage(PageModels.ElectricVehicleAddCompatibleVehiclePageModel pageModel)
        {
            InitializeComponent();
        }
    }
}
