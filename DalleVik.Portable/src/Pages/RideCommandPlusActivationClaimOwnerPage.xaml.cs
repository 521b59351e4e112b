/*
 * Code-behind for a XAML page whose markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RideCommandPlusActivationClaimOwnerPage : PageBase
    {
        public RideCommandPlusActivationClaimOwnerPage()
        {
            // Creates the controls declared in the paired XAML; named elements are null until this
            // runs.
            InitializeComponent();
        }
    }
}
