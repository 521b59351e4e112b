/*
 * Specializes the drawer for a point of interest: it picks the details label from the view model,
 * then builds summary, details and photo views that all bind to that same view model.
 */
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Pages;
#region Usings

using Xamarin.Forms;
using XLabs.Platform.Device;

#endregion


namespace DalleVik.Portable.Pages
{
    public class PointOfInterestDrawerView : DrawerView
    {
        private PointOfInterestDrawerViewModel viewModel;

        private IDisplay display;

        public PointOfInterestDrawerView(
            PointOfInterestDrawerViewModel viewModel,
            IDisplay display
        ) : base(display, DetailsName(viewModel), string.Empty, true)
        {
            this.viewModel = viewModel;

            this.display = display;

            // Both fields are assigned before this call, so anything LayoutDrawerView reads from
            // them is already set.
            this.LayoutDrawerView();
        }

        protected override StackLayout CreateSummaryStack()
        {
            return new PointOfInterestSummaryView(display, this.viewModel)
            {
                BindingContext = this.viewModel
            };
        }

        protected override ScrollView CreateDetailsScrollView()
        {

            return new PointOfInterestDetailsView(display)
            {
                BindingContext = this.viewModel
            };
        }

        protected override ScrollView CreateExtraContentScrollView()
        {
            return new PointOfInterestPhotosView()
            {
                BindingContext = this.viewModel
            };

        }

        /// <summary>
        /// Returns "Details" when PointOfInterestDetailsView reports content for this model,
        /// otherwise an empty string. It is static because it runs inside the base constructor
        /// call, before this instance's fields are assigned.
        /// </summary>
        private static string DetailsName(
                PointOfInterestDrawerViewModel viewModel)
        {
            return
                PointOfInterestDetailsView.HasDetailsToShow(viewModel) ? 
                    "Details" :
                    string.Empty;
        }
    }
}
