/*
 * Code-behind for a compiled-XAML view derived from ActivityPageDetailsViewBase; it only builds
 * its markup content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages.CommunityTab
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaypointActivityPageDetailsView : ActivityPageDetailsViewBase
    {
        public WaypointActivityPageDetailsView()
        {
            // Loads the compiled XAML; named elements from the markup stay null until this runs.
            InitializeComponent();
        }
    }
}
