/*
 * Builds the signed-out page for the rides tab. It sets the title, the login button's text,
 * UI-test StyleId and command binding, and a prompt label, then passes two image names to
 * DrawPageView, whose result becomes the page content.
 */
using System;
using System.Linq.Expressions;

using Xamarin.Forms;

using XLabs.Platform.Device;

using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
	// -------------------------------------------------------------
	// Title: RecordingsGuestPropPage
	// Description: Logged-out Recordings Page.
	// -------------------------------------------------------------
	public class RecordingsGuestPropPage : GuestPropPageBase
	{
		public RecordingsGuestPropPage(IDisplay display)
			: base(display)
		{
			// The typed lambda becomes the binding path SignUpSignInCommand, looked up on the
			// button's BindingContext.
			Expression<Func<RecordingsGuestPropPageModel, object>> pageModel = vm => vm.SignUpSignInCommand;

			// SkuCasing is applied to the title and button text but not to the label prompt.
			Title = StringResources.RidesTabTitle.SkuCasing();

			LoginButton.Text = StringResources.LogInToContinueButton.SkuCasing();
            LoginButton.StyleId = "btnLogInOrRegisterToContinue";
			LoginButton.SetBinding(Button.CommandProperty, pageModel);

			LoginLabel.Text = StringResources.LoginToTrackRides;

			// Setup the background image
			var imageName = "WalkthroughRides.png";
			var resourceName = "DalleVik.Portable.Resources.Trees.png";

			Content = DrawPageView(imageName, resourceName);
		}
	}
}
