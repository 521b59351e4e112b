/*
 * Holds one instance of each of the four ride-planning summary views and hands back the one that
 * matches a requested summary type.
 */
using DalleVik.Portable.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    public class RidePlanningSummaryViewSelector
    {
        public StackLayout RidePlanningDrawerSummaryView { get; set; }
        public StackLayout RidePlanningDrawerAdHocSummaryView { get; set; }
        public StackLayout RidePlanningControlPointDrawerView { get; set; }
        public StackLayout RidePlanningRideAreaSummaryView { get; set; }

        /// <summary>
        /// All four views are created once here, so repeated calls to SelectSummaryView return the
        /// same instances rather than new ones.
        /// </summary>
        public RidePlanningSummaryViewSelector()
        {
            RidePlanningDrawerSummaryView = new RidePlanningDrawerSummaryView();
            RidePlanningDrawerAdHocSummaryView = new RidePlanningDrawerAdHocSummaryView();
            // The property name differs from the class it holds: the control point view is a
            // RidePlanningDrawerControlPointSummaryView.
            RidePlanningControlPointDrawerView = new RidePlanningDrawerControlPointSummaryView();
            RidePlanningRideAreaSummaryView = new RidePlanningRideAreaSummaryView();
        }

        public StackLayout SelectSummaryView(RidePlanningSummaryViewType summaryViewType)
        {
            switch (summaryViewType)
            {
                case RidePlanningSummaryViewType.AdHoc:
                    return RidePlanningDrawerAdHocSummaryView;
                case RidePlanningSummaryViewType.ControlPoint:
                    return RidePlanningControlPointDrawerView;
                case RidePlanningSummaryViewType.RideArea:
                    return RidePlanningRideAreaSummaryView;
                // Default and any enum value not listed above both fall back to the general drawer
                // summary view.
                case RidePlanningSummaryViewType.Default:
                default:
                    return RidePlanningDrawerSummaryView;
            }
        }

    }
}
