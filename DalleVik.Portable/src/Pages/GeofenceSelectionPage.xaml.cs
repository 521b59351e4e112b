using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Notifications;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeofenceSelectionPage
    {
        private readonly GeofenceSelectionPageModel viewModel;

        public GeofenceSelectionPage(GeofenceSelectionPageModel pageModel, IFeatureService featureService)
        {
            InitializeComponent();

            BindingContext = viewModel = pageModel;
            // TwoWay lets the map write its top margin back to the source. CompassY is the page
            // model's, so the binding names it as source and is set before the map's own context.
            mapBox.SetBinding(Map.Mapbox.MapView.TopMarginProperty, new Binding(nameof(viewModel.CompassY), BindingMode.TwoWay, source: viewModel));
            // The map gets its own binding context, so bindings set on mapBox resolve their paths
            // against MapViewModel, not the page model.
            mapBox.BindingContext = viewModel.MapViewModel;

            clearButton.SetBinding(Button.CommandProperty, nameof(viewModel.ClearCommand));
            saveButton.SetBinding(Button.CommandProperty, nameof(viewModel.SaveCommand));

            var backItem = new BackToolbarItem(Device.RuntimePlatform == Device.iOS);
            backItem.SetBinding(MenuItem.CommandProperty, nameof(viewModel.BackCommand));
            ToolbarItems.Add(backItem);

            // The title follows the area feature flag.
            Title = featureService.IsAreaFeatureEnabled() ? StringResources.DrawAreaText.ToTitleCase() : StringResources.AddGeofenceText.ToTitleCase();
        }
    }
}
