/*
 * Sets up the vehicle specs page by handing the page model and page name to the base page, loading
 * the XAML layout, binding it to the model and setting a localized title.
 */
using Xamarin.Forms;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
    public partial class VehicleSpecsPage : SelectedVehiclePage
    {
        public VehicleSpecsPage(VehicleSpecsPageModel pageModel):base(pageModel, nameof(VehicleSpecsPage))
        {
            InitializeComponent();
            BindingContext = pageModel;
            Title = StringResources.VehicleSpecsPageTitle.SkuCasing();
        }
    }
}
