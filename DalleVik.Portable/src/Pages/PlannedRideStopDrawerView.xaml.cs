/*
 * Supplies the top drawer for a stop on a planned ride. It always has a summary bound to the view
 * model. It has a details view only when the stop's summary type is a point of interest or a ride
 * area.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Pages.MapTab.TopDrawerView;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class PlannedRideStopDrawerView : TopDrawerView
    {
        private readonly PlannedRideStopDrawerViewModel viewModel;
        public PlannedRideStopDrawerView(PlannedRideStopDrawerViewModel viewModel)
        {
            this.viewModel = viewModel;
            // Initial details visibility comes from the view model and is set before the drawer is
            // laid out.
            DetailsAreVisible = viewModel.ShouldShowDetails;
            LayoutDrawerView();
        }

        protected override View CreateSummary() =>
            new PlannedRideStopSummaryView
            {
                BindingContext = viewModel
            };

        protected override View CreateDetails()
        {
            var detailsView = new PlannedRideStopDetailsViewSelector();
            // The selector is created on every call, even when the summary type leads to the
            // default branch.
            switch (viewModel.SummaryViewType)
            {
                case RidePlanningSummaryViewType.PointOfInterest:
                case RidePlanningSummaryViewType.RideArea:
                    return detailsView.GetView(viewModel);
                // Any other summary type gets no details view, and null is returned.
                default:
                    return null;
            }
        }
    }
}
