/*
 * Drawer for an active ride that sets the given view model as binding context before
 * LayoutDrawerView runs, supplying summary and details views.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class ActiveRideDrawerView : TopDrawerView
    {
        public ActiveRideDrawerView(PageModels.ActiveRideDrawerViewModel viewModel)
        {
            BindingContext = viewModel;

            LayoutDrawerView();
        }

        protected override View CreateSummary()
        {
            return new ActiveRideSummaryView();
        }

        protected override View CreateDetails()
        {
            return new ActiveRideDetailsView();
        }
    }
}
