/*
 * Compiled-XAML page that builds its controls when constructed and, each time it appears, runs the
 * base appearing logic before tagging the screen.
 */
using DalleVik.Portable.PageModels.Notifications;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsPage : PageBase
    {
        public NotificationsPage() { InitializeComponent(); }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so returning to this page tags the screen again.
            App.Localytics.TagScreen("Notifications Page");
        }
    }
}
