/*
 * A popup page whose whole content comes from its compiled XAML; the constructor only loads it.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EVBatteryPopupPage : PopupPage
    {
        public EVBatteryPopupPage()
        {
            InitializeComponent();
        }
    }
}
