/*
 * Builds the signed-out page for the maintenance tab the same way as the rides guest page. It sets
 * the title, binds the login button to the page model's sign-in command, and sets a
 * vehicle-specific prompt and walkthrough image before DrawPageView produces the content.
 */
using System;
using System.Linq.Expressions;

using Xamarin.Forms;

using XLabs.Platform.Device;

using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
	// -------------------------------------------------------------
	// Title: VehicleGuestPropPage
	// Description: Logged-out Vehicles Page.
	// -------------------------------------------------------------
	public class VehicleGuestPropPage : GuestPropPageBase
	{
		public VehicleGuestPropPage(IDisplay display)
			: base(display)
		{
			// Create the binding for the sign-in command
			Expression<Func<VehicleGuestPropPageModel, object>> pageModel = vm => vm.SignUpSignInCommand;

			Title = StringResources.MaintenanceTabTitle.SkuCasing();

			LoginButton.Text = StringResources.LogInToContinueButton.SkuCasing();
			LoginButton.SetBinding(Button.CommandProperty, pageModel);
            LoginButton.StyleId = "btnLogInOrRegisterToContinue";
            LoginLabel.Text = StringResources.LoginToManageVehicles;

			// Setup the background image
			var imageName = "WalkthroughMaintenance.png";
			// This is the same resource the rides guest page uses; only the walkthrough image
			// differs between the two pages.
			var resourceName = "DalleVik.Portable.Resources.Trees.png";

			Content = DrawPageView(imageName, resourceName);
		}
	}
}
