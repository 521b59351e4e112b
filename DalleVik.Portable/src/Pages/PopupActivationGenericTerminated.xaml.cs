/*
 * Code-behind for a popup page that adds no logic beyond building its XAML-defined layout on
 * construction.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivationGenericTerminatedPopupPage : RGPopupPageBase
    {
        /// <summary>
        /// InitializeComponent creates the XAML elements, so it must run before anything touches
        /// them.
        /// </summary>
        public ActivationGenericTerminatedPopupPage() => InitializeComponent();
    }
}
