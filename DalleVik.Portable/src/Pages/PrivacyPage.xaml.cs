/*
 * Code-behind for a XAML-compiled page, derived from PageBase, whose constructor only loads its
 * markup.
 */
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyPage : PageBase
    {
        public PrivacyPage()
        {
            // Builds the controls declared in the XAML, so it must run before any of them is
            // touched.
            InitializeComponent();
        }
    }
}
