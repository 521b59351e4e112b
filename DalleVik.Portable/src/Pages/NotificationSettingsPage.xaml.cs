/*
 * Code-behind for a page that forwards each switch toggle to the page model's UpdateGroupCommand,
 * passing the switch's binding context as the parameter. Toggles raised before the page first
 * appears are ignored.
 */
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationSettingsPage : PageBase
    {
        /// <summary>
        /// Stays false until OnAppearing runs, so Toggled events raised while bindings first set
        /// switch values are not sent to the page model.
        /// </summary>
        private bool hasAppeared;

        public NotificationSettingsPage()
        {
            InitializeComponent();
        }

        private NotificationSettingsPageModel PageModel =>
            (BindingContext as NotificationSettingsPageModel);

        protected override void OnAppearing()
        {
            base.OnAppearing();
            hasAppeared = true;
        }

        private void UpdatePreferences_Toggled(object sender, ToggledEventArgs e)
        {
            if (hasAppeared)
            {
                var switchControl = sender as Switch;
                // The switch's BindingContext is the item it was bound to, and it goes to the
                // command as its parameter.
                PageModel.UpdateGroupCommand.Execute(switchControl.BindingContext);
            }
        }
    }
}
