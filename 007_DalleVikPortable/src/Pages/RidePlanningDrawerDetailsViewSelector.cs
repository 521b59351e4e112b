using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    /// <summary>
    /// Picks the details view shown under the summary, based on the selected stop's model type.
    /// </summary>
    public class RidePlanningDrawerDetailsViewSelector
    {
        public View GetView(RidePlanningDrawerViewModel viewModel)
        {
            switch (viewModel.ModelType)
            {
                case PlannedRideDrawerArguments.ModelTypes.PointOfInterest:
                    return new PointOfInterestDetailsView(viewModel.GetDetailsDrawerViewModel<PointOfInterestDrawerViewModel>());
                case PlannedRideDrawerArguments.ModelTypes.Waypoint:
                    return new WaypointDetailsView(viewModel.GetDetailsDrawerViewModel<WaypointDrawerViewModel>());
                case PlannedRideDrawerArguments.ModelTypes.Dealer:
                    return new DealerDetailsView(viewModel.GetDetailsDrawerViewModel<DealerDrawerViewModel>());
                case PlannedRideDrawerArguments.ModelTypes.RideArea:
                    var vm = viewModel.GetDetailsDrawerViewModel<TrailSystemDrawerViewModel>();
                    // Only the ride-area view also gets the feature and messaging services, and
                    // only here is its BindingContext set explicitly. Any other model type returns
                    // null.
                    return new TrailSystemDetailsView(viewModel.FeatureService, viewModel.MessagingService, vm) { BindingContext = vm };
                default:
                    break;
            }

            return null;
        }
    }
}
