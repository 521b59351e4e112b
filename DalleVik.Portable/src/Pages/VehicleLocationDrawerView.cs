/*
 * Builds a top drawer that shows only a vehicle location summary, with its details and button rows
 * turned off before layout runs.
 */
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class VehicleLocationDrawerView : TopDrawerView
    {
        public VehicleLocationDrawerView()
        {
            DetailsAreVisible = false;
            ButtonsAndDetailsRowIsVisisble = false;
            LayoutDrawerView();
        }

        protected override View CreateSummary()
        {
            var summary = new VehicleLocationSummaryView();
            summary.SetBinding(BindingContextProperty, new Binding("BindingContext", BindingMode.TwoWay, source: this));
            // The summary keeps its own left, top and right padding; only the bottom is set to 6.
            summary.Padding = new Thickness(summary.Padding.Left, summary.Padding.Top, summary.Padding.Right, 6);
            return summary;
        }
    }
}
