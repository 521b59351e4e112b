/*
 * Code-behind for a Label subclass whose appearance comes from its paired XAML, which is compiled
 * at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DalleVik.Portable.Converters;


namespace DalleVik.Portable.Pages.CommunityTab
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaypointActivityListItemDetailsView : Xamarin.Forms.Label
    {
        public WaypointActivityListItemDetailsView()
        {
            // Applies the XAML-defined properties; anything set before this call may be
            // overwritten.
            InitializeComponent();
        }
    }
}
