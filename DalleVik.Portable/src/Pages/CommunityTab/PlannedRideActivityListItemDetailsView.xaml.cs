/*
 * Code-behind for a StackLayout defined in compiled XAML; it only loads that markup.
 */
using DalleVik.Portable.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages.CommunityTab
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlannedRideActivityListItemDetailsView : StackLayout
    {
        public PlannedRideActivityListItemDetailsView()
        {
            // Builds the children declared in the paired XAML; named elements stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
