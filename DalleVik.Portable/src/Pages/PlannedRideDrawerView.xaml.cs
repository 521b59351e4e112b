/*
 * Supplies the top drawer for a planned ride. The base TopDrawerView asks this class for summary
 * and details views, and it builds both against one shared view model. The details view also gets
 * the device information and feature services.
 */
using Xamarin.Forms;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using DalleVik.Portable.Pages.MapTab.TopDrawerView;

namespace DalleVik.Portable.Pages
{
    public class PlannedRideDrawerView : TopDrawerView
    {
        private readonly PlannedRideDrawerViewModel viewModel;
        private readonly DeviceInformationServiceBase display;
        private readonly IFeatureService featureService;

        public PlannedRideDrawerView(
            PlannedRideDrawerViewModel viewModel,
            DeviceInformationServiceBase display,
            IFeatureService featureService)
        {
            this.display = display;
            this.featureService = featureService;
            this.viewModel = viewModel;
            // All three fields are set before LayoutDrawerView runs, so any overrides it invokes
            // see them filled in.
            LayoutDrawerView();
        }

        protected override View CreateSummary() =>
            new PlannedRideSummaryView
            {
                BindingContext = viewModel
            };

        /// <summary>
        /// The details view takes the services and the view model through its constructor, as well
        /// as the view model as its binding context.
        /// </summary>
        protected override View CreateDetails() =>
            new PlannedRideDetailsView(display, featureService, viewModel)
            {
                BindingContext = viewModel
            };
    }
}
