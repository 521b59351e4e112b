/*
 * Code-behind for a popup page whose content is declared in XAML compiled at build time.
 */
using DalleVik.Portable.PageModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ShowAlertPopUpPage : RGPopupPageBase
{
    public ShowAlertPopUpPage()
    {
        // Creates the controls declared in XAML; they are unavailable until this runs.
        InitializeComponent();
    }
}
