/*
 * A top drawer for a public waypoint that gives a compact summary view and an expanded details
 * view, both built over one shared view model.
 */
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class PublicWaypointDrawerView : TopDrawerView
    {
        private PublicWaypointDrawerViewModel viewModel;
        private DeviceInformationServiceBase display;
        private ILocationService locationService;
        
        public PublicWaypointDrawerView(
            PublicWaypointDrawerViewModel viewModel,
            DeviceInformationServiceBase deviceInformationService,
            ILocationService locationService)
        {
            // These fields are assigned before LayoutDrawerView because the CreateSummary and
            // CreateDetails overrides read them and would otherwise see nulls if called during
            // layout.
            this.viewModel = viewModel;
            display = deviceInformationService;
            this.locationService = locationService;

            LayoutDrawerView();
        }

        protected override View CreateSummary()
        {
            // Only the summary receives the location service.
            return new PublicWaypointSummaryView(viewModel, locationService);
        }

        protected override View CreateDetails()
        {
            // The details constructor already sets the same view model as its binding context.
            return new PublicWaypointDetailsView(viewModel) { BindingContext = viewModel };
        }
    }
}
