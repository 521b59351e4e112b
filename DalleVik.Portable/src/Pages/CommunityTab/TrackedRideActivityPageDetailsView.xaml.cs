/*
 * Code-behind for a Xamarin.Forms view whose XAML is compiled at build time rather than parsed at
 * runtime.
 */
using DalleVik.Portable.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages.CommunityTab
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrackedRideActivityPageDetailsView
    {
        public TrackedRideActivityPageDetailsView()
        {
            // Builds the controls declared in the paired XAML; named elements stay null until this
            // call runs.
            InitializeComponent();
        }
    }
}
