/*
 * A StackLayout whose content is declared in its companion XAML, which is compiled at build time.
 */
using Polaris.ConnectedVehicle.Contracts;

using DalleVik.Portable.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages.CommunityTab
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrackedRideActivityListItemDetailsView : StackLayout
    {
        public TrackedRideActivityListItemDetailsView()
        {
            // Builds the child views declared in the XAML.
            InitializeComponent();
        }
    }
}
