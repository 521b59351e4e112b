/*
 * A content view card whose layout is declared in its paired XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls.HomePageCards.RideCommandPlus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClaimOwnershipCardControl : ContentView
    {
        public ClaimOwnershipCardControl()
        {
            // Builds the XAML-declared children; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
