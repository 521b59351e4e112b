/*
 * Builds the post-splash screen in code: a page with background plates and a bottom row of two
 * bold, transparent buttons, SIGN IN and GUEST. The two buttons are bound to the page model's
 * sign-in and skip commands. Empty expanding views push that row down the page.
 */
using DalleVik.Portable.PageModels;
using Xamarin.Forms;


namespace DalleVik.Portable.Pages
{
	public class PostSplashPage : ContentPageBase, INoAnimationOnTransition
	{
		public PostSplashPage()
		{
			// The top padding of 20 applies on iOS only, the first argument of Device.OnPlatform.
			Padding = new Thickness(0, Device.OnPlatform(20, 0, 0), 0, 0);
			BackgroundPlates = DalleVik.Portable.Background.GetBackgroundPlates(false);
			var buttonStyle = new Style(typeof(Button))
			{
				Setters =
				{
					new Setter
					{
						Property = Button.FontAttributesProperty,
						Value = FontAttributes.Bold
					},
					new Setter
					{
						Property = Button.FontSizeProperty,
						Value = Device.GetNamedSize(NamedSize.Medium, typeof(Button))
					},
					new Setter
					{
						Property = Button.TextColorProperty,
						Value = ColorPalette.White
					},
					new Setter
					{
						Property = Button.BackgroundColorProperty,
						Value = Color.Transparent
					},
					new Setter
					{
						Property = Button.HorizontalOptionsProperty,
						Value = LayoutOptions.CenterAndExpand
					}
				}
			};
			
			var login = new Button { Text = "SIGN IN", Style = buttonStyle };
			// Resolved against the page's BindingContext, which must be a PostSplashPageModel for
			// the commands to bind.
			login.SetBinding(Button.CommandProperty, (PostSplashPageModel vm) => vm.SignUpSignInCommand);
			var skip = new Button { Text = "GUEST", Style = buttonStyle };
			skip.SetBinding(Button.CommandProperty, (PostSplashPageModel vm) => vm.SkipSignInCommand);
			var buttonBottom = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.FillAndExpand, Children = { login, skip } };
			// The two empty views and the button row all fill and expand, so spare height is split
			// three ways and the buttons land in the lower third.
			var content = new StackLayout
			{
				Children = {
								new ContentView { VerticalOptions = LayoutOptions.FillAndExpand }, 
								new ContentView { VerticalOptions = LayoutOptions.FillAndExpand },
								buttonBottom
							}

			};
			Content = content;
		}
	}
}
