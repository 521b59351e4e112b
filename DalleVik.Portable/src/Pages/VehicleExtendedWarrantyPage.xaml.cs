/*
 * Sets up the extended-warranty page for the selected vehicle: hands the model and page name to
 * the base, loads the XAML, binds it and sets the title.
 */
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public partial class VehicleExtendedWarrantyPage : SelectedVehiclePage
    {
        public VehicleExtendedWarrantyPage(VehicleExtendedWarrantyPageModel pageModel) : base(pageModel, nameof(VehicleExtendedWarrantyPage))
        {
            InitializeComponent();

            BindingContext = pageModel;

            Title = StringResources.ExtendedWarrantyPageTitle.SkuCasing();
        }
    }
}
