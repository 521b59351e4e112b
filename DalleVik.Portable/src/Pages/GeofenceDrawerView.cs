/*
 * Top drawer for a geofence whose summary and details views both take their binding context from
 * the drawer's data.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class GeofenceDrawerView : TopDrawerView
    {
        public GeofenceDrawerView()
        {
            LayoutDrawerView();
        }

        protected override View CreateSummary()
        {
            var summaryView = new GeofenceSummaryView();
            // The "." path binds to the whole context object rather than one of its properties, so
            // both child views see the same geofence data.
            summaryView.SetBinding(BindableObject.BindingContextProperty, ".");
            return summaryView;
        }

        protected override View CreateDetails()
        {
            var summaryView = new GeofenceDetailsView();
            summaryView.SetBinding(BindableObject.BindingContextProperty, ".");
            return summaryView;
        }
    }
}
