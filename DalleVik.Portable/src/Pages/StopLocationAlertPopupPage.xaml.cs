/*
 * Popup page based on Rg.Plugins.Popup's PopupPage; its constructor only loads the XAML layout,
 * which is compiled at build time.
 */
using Rg.Plugins.Popup.Pages;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StopLocationAlertPopupPage : PopupPage
    {
        public StopLocationAlertPopupPage()
        {
            InitializeComponent();
        }
    }
}
