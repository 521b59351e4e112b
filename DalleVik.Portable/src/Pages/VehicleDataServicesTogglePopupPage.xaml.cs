/*
 * Popup page with no logic of its own beyond loading its compiled XAML layout.
 */
using DalleVik.Portable.Controls.Buttons;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehicleDataServicesTogglePopupPage : RGPopupPageBase
    {
        public VehicleDataServicesTogglePopupPage()
        {
            // Must run first so the elements declared in the XAML exist.
            InitializeComponent();
        }
    }
}
