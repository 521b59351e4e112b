/*
 * Code-behind for a XAML-defined page whose markup is compiled at build time; construction simply
 * loads that markup.
 */
using DalleVik.Portable.PageModels;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivationTimeoutPopupPage
    {
        public ActivationTimeoutPopupPage()
        {
            InitializeComponent();
        }
    }
}
