/*
 * Xamarin.Forms page whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Auth0SettingsPage : ContentPage
    {
        public Auth0SettingsPage()
        {
            // Builds the XAML-declared controls; they must exist before use.
            InitializeComponent();
        }
    }
}
