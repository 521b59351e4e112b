/*
 * Builds the details view for a planned ride stop drawer by switching on the stop's model type,
 * fetching the matching typed details view model from the drawer view model, and wrapping it in
 * the corresponding view. Three of the four views get an IDisplay freshly resolved from AppIoC on
 * each call.
 */
using DalleVik.Portable.Models.Parameters;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using XLabs.Platform.Device;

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
                    return new PointOfInterestDetailsView(AppIoC.Resolve<IDisplay>()) { BindingContext = poiVM };
                case PlannedRideStopViewModelArguments.ModelTypeValue.Waypoint:
                    var wayVM = viewModel.GetDetailsDrawerViewModel<WaypointDrawerViewModel>();
                    // The waypoint view receives its view model both through the constructor and
                    // as BindingContext.
                    return new WaypointDetailsView(AppIoC.Resolve<IDisplay>(), wayVM) { BindingContext = wayVM };
                case PlannedRideStopViewModelArguments.ModelTypeValue.Dealer:
                    var dealerVM = viewModel.GetDetailsDrawerViewModel<DealerDrawerViewModel>();
                    // The dealer view gets its view model only through the constructor; no
                    // BindingContext is set here.
                    return new DealerDetailsView(dealerVM);
                // RideArea stops are shown with the trail system view and its view model.
                case PlannedRideStopViewModelArguments.ModelTypeValue.RideArea:
                    var trailVM = viewModel.GetDetailsDrawerViewModel<TrailSystemDrawerViewModel>();
                    return new TrailSystemDetailsView(AppIoC.Resolve<IDisplay>(), trailVM)
                    {
                        BindingContext = trailVM
                    };
                default:
                    return null;
            }
        }
    }
}
