/*
 * Sets up the battery tab page for users who are not logged in. It sets the title and login
 * prompt, binds the login button to the page model's sign-up/sign-in command, and builds the
 * content from the base class's view with two images.
 */
using DalleVik.Portable;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xamarin.Forms;
using XLabs.Platform.Device;


namespace DalleVik.Portable.Pages
{
    public class ElectricVehicleDashboardGuestPropPage : GuestPropPageBase
    {
        public ElectricVehicleDashboardGuestPropPage(IDisplay display): base(display)
        {
            Title = StringResources.BatteryTabTitle.SkuCasing();
            LoginButton.Text = StringResources.LogInToContinueButton.SkuCasing();
            LoginLabel.Text = "Log in to view Battery and Vehicle Usage Data.";
            LoginButton.StyleId = "btnLogInOrRegisterToContinue";
            // The typed binding resolves SignUpSignInCommand against the page's BindingContext, so
            // it only takes effect once that context is the matching page model.
            LoginButton.SetBinding<ElectricVehicleDashboardGuestPropPageModel>(Button.CommandProperty, pageModel => pageModel.SignUpSignInCommand);
            Content = DrawPageView("WalkthroughBattery.png", "DalleVik.Portable.Resources.Trees.png");
        }

    }
}
