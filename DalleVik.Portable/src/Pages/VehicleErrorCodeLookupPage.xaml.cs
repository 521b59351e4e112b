/*
 * Shows the error code lookup page for the selected vehicle, and when it appears it adds a
 * preferred-dealer widget bound to the page model.
 */
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Controls.Widgets;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehicleErrorCodeLookupPage : SelectedVehiclePage
    {
        public VehicleErrorCodeLookupPage(VehicleErrorCodeLookupPageModel pageModel) : base(pageModel, nameof(VehicleErrorCodeLookupPage))
        {
            InitializeComponent();
            BindingContext = pageModel;
            Title = StringResources.VehicleErrorCodeLookupPageTitle.SkuCasing();
        }

        /// <summary>
        /// The cast throws if BindingContext is later set to another type.
        /// </summary>
        private VehicleErrorCodeLookupPageModel PageModel => (VehicleErrorCodeLookupPageModel)BindingContext;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // OnAppearing runs every time the page is shown, so this check stops the widget being
            // inserted again once the stack holds two children.
            if (dealerStack.Children.Count != 2)
            {
                var dealerInfo = new DealerWidgetControl
                {
                    Margin = new Thickness(0, 15, 0, 0)
                };

                dealerInfo.SetBinding(BindingContextProperty, nameof(PageModel.PreferredDealerCellViewModel));
                dealerInfo.SetBinding(IsVisibleProperty, nameof(PageModel.PreferredDealer), converter: new ObjectHasValueConverter());

                // Inserting at index 0 puts the widget above the stack's other children.
                dealerStack.Children.Insert(0, dealerInfo);
            }
        }
    }
}
