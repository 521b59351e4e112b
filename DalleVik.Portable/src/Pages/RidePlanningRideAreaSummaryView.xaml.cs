/*
 * Code-behind for a stack layout whose contents are built from its compiled XAML by
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RidePlanningRideAreaSummaryView : StackLayout
    {
        public RidePlanningRideAreaSummaryView()
        {
            InitializeComponent();
        }
    }
}
