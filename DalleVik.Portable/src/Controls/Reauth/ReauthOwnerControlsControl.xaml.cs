/*
 * Code-behind for a Xamarin.Forms view whose constructor only loads its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls.Reauth
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReauthOwnerControlsControl : ContentView
    {
        public ReauthOwnerControlsControl()
        {
            // Elements named in the XAML stay null until this runs.
            InitializeComponent();
        }
    }
}
