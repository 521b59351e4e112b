/*
 * Popup page whose content is defined in its XAML; the class adds no logic of its own.
 */
using Rg.Plugins.Popup.Pages;
using DalleVik.Portable.PageModels;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPermissionConfirmationPopupPage : RGPopupPageBase
    {
        public NotificationPermissionConfirmationPopupPage()
        {
            // Creates the controls declared in the XAML, so none of them exist before this call.
            InitializeComponent();
        }
    }
}
