/*
 * Sets up the add-vehicle start page by swapping the navigation bar's default back button for a
 * toolbar back item, and reports a screen view to Localytics each time the page appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    public partial class AddVehicleStartPage : PageBase
    {
        private readonly PageModels.AddVehicleStartPageModel pageModel;
        public AddVehicleStartPage(PageModels.AddVehicleStartPageModel pageModel)
        {
            InitializeComponent();

            this.pageModel = pageModel;
            NavigationPage.SetHasBackButton(this, false);
            var back = new Controls.BackToolbarItem(false) { AutomationId = "btnBack" };
            // The path is just the string "BackCommand", so it resolves against the page's
            // BindingContext, not the stored pageModel field.
            back.SetBinding(MenuItem.CommandProperty, nameof(pageModel.BackCommand));
            ToolbarItems.Add(back);
            // Prevents text from displaying in back button
            NavigationPage.SetBackButtonTitle(this, string.Empty);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, including returns from later pages, not only the first
            // display.
            App.Localytics.TagScreen("Add Vehicle Start Page");
        }
    }
}
