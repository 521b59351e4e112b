/*
 * Maps the drawer view model's ModelType to a details view. For each handled type it pulls the
 * matching typed details view model through GetDetailsDrawerViewModel and hands it to a new view.
 * The point-of-interest, waypoint and trail-system views also get an IDisplay resolved from
 * AppIoC.
 */
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using XLabs.Platform.Device;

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
                    var poiVM = viewModel.GetDetailsDrawerViewModel<PointOfInterestDrawerViewModel>();
                    return new PointOfInterestDetailsView(AppIoC.Resolve<IDisplay>()) { BindingContext = poiVM };
                case PlannedRideDrawerArguments.ModelTypes.Waypoint:
                    var wayVM = viewModel.GetDetailsDrawerViewModel<WaypointDrawerViewModel>();
                    // The waypoint view receives the same view model twice: as a constructor
                    // argument and as its BindingContext.
                    return new WaypointDetailsView(AppIoC.Resolve<IDisplay>(), wayVM) { BindingContext = wayVM };
                case PlannedRideDrawerArguments.ModelTypes.Dealer:
                    // Here only the constructor receives the dealer view model; no BindingContext
                    // is set.
                    return new DealerDetailsView(viewModel.GetDetailsDrawerViewModel<DealerDrawerViewModel>());
                case PlannedRideDrawerArguments.ModelTypes.RideArea:
                    // The RideArea type is shown with the trail-system view model and view.
                    var vm = viewModel.GetDetailsDrawerViewModel<TrailSystemDrawerViewModel>();
                    // Any other model type returns null.
                    return new TrailSystemDetailsView(AppIoC.Resolve<IDisplay>(), vm) { BindingContext = vm };
                default:
                    break;
            }

            return null;
        }
    }
}
