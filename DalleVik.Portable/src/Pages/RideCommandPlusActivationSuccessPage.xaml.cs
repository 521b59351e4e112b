/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RideCommandPlusActivationSuccessPage : PageBase
    {
        public RideCommandPlusActivationSuccessPage()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
