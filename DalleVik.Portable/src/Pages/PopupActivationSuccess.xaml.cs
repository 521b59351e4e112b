/*
 * Code-behind for a popup page whose constructor only builds the layout declared in its compiled
 * XAML.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivationSuccessPopupPage : RGPopupPageBase
    {
        /// <summary>
        /// The XAML elements exist only after InitializeComponent returns.
        /// </summary>
        public ActivationSuccessPopupPage() => InitializeComponent();
    }
}
