/*
 * Shows geofence activity details, binding the area label's text to Model.Area as a number with
 * units.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages.CommunityTab
{
    public partial class GeofenceActivityPageDetailsView : ActivityPageDetailsViewBase
    {
        public GeofenceActivityPageDetailsView()
        {
            // Runs first because it creates areaLabel from the XAML, which the binding below uses.
            InitializeComponent();

            areaLabel.SetBinding(Label.TextProperty, "Model.Area", converter: new UserUnitsConverter(UserUnits.SqMiAndAcresOrSqKmAndHectaresOrSqFtAndSqMeters, "0.#", string.Empty, UserUnitsDisplay.NumberAndUnits));
        }
    }
}
