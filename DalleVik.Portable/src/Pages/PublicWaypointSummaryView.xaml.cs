/*
 * Code-behind for a waypoint summary view that uses the given drawer view model as its binding
 * context and shows the waypoint's distance from the user in the distanceToMe label, converted
 * through the supplied location service and formatted in miles or kilometres.
 */
using DalleVik.Portable.Extensions;
using DalleVik.Portable.I18n;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    public partial class PublicWaypointSummaryView : ContentView
    {
        readonly ILocationService locationService;
        PublicWaypointDrawerViewModel viewModel;

        public PublicWaypointSummaryView(PublicWaypointDrawerViewModel viewModel, ILocationService locationService)
        {
            InitializeComponent();

            BindingContext = this.viewModel = viewModel;
            this.locationService = locationService;
            // The binding path resolves to "Waypoint.GeoCoordinate" on the view model, so it
            // depends on BindingContext being set above; "F1" formats the distance to one decimal
            // place.
            distanceToMe.SetBinding(Label.TextProperty, new Binding(nameof(viewModel.Waypoint) + "." + nameof(viewModel.Waypoint.GeoCoordinate), converter: new DistanceToUserConverter(this.locationService),
            converterParameter: new UserUnitsConverter(UserUnits.MiKm, "F1", "", UserUnitsDisplay.NumberAndUnits)));

            VerticalOptions = LayoutOptions.Start;
            Margin = 0;
            Padding = 0;
        }
    }
}
