/*
 * Code-behind for a page deriving from RGPopupPageBase, with all of its content declared in
 * compiled XAML.
 */
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IgnitionSecurityPendingStatusPopupPage : RGPopupPageBase
    {
        public IgnitionSecurityPendingStatusPopupPage()
        {
            // Loads the XAML-declared controls; without this call the page shows none of them.
            InitializeComponent();
        }
    }
}
