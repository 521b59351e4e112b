using DalleVik.Portable.Models.Parameters;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class PlannedRideStopDetailsViewSelector
    {
        /// <summary>
        /// Returns null for a model type not listed below, so callers must handle a missing details
        /// view.
        /// </summary>
        public View GetView(PlannedRideStopDrawerViewModel viewModel)
        {
            switch (viewModel.ModelType)
            {
                case PlannedRideStopViewModelArguments.ModelTypeValue.PointOfInterest:
                    // The requested view-model type has to match the stop's model type.
                    var poiVM = viewModel.GetDetailsDrawerViewModel<PointOfInterestDrawerViewModel>();
                    return new PointOfInterestDetailsView(poiVM);
                case PlannedRideStopViewModelArguments.ModelTypeValue.Waypoint:
                    var wayVM = viewModel.GetDetailsDrawerViewModel<WaypointDrawerViewModel>();
                    return new WaypointDetailsView(wayVM);
                case PlannedRideStopViewModelArguments.ModelTypeValue.Dealer:
                    var dealerVM = viewModel.GetDetailsDrawerViewModel<DealerDrawerViewModel>();
                    return new DealerDetailsView(dealerVM);
                case PlannedRideStopViewModelArguments.ModelTypeValue.RideArea:
                    var trailVM = viewModel.GetDetailsDrawerViewModel<TrailSystemDrawerViewModel>();
                    // Only the ride-area view sets BindingContext here, and it uses the stop's
                    // feature and messaging services.
                    return new TrailSystemDetailsView(viewModel.FeatureService, viewModel.MessagingService, trailVM)
                    {
                        BindingContext = trailVM
                    };
                default:
                    return null;
            }
        }
    }
}
