/*
 * Builds the performance page as one AbsoluteLayout of stacked layers: a full-size backdrop, a
 * centered promo image, and a bottom button that runs the page model's link command. The backdrop
 * depends on the app SKU, and each layer's position comes from proportional bounds.
 */
using Xamarin.Forms;
using DalleVik.Portable.PageModels;
using Akavache;
using Newtonsoft.Json;
using XLabs.Platform.Device;
using XLabs.Platform.Services;
using System.Linq;
using Acr.UserDialogs;

namespace DalleVik.Portable.Pages
{
	public class GaugesPage : ContentPageBase
	{		
		public GaugesPage (GaugesPageModel gaugesPageModel,IDisplay display)
		{			
			BackgroundPlates = DalleVik.Portable.Background.GetBackgroundStandard();
		
			Title = "PERFORMANCE";

			//translucent top portion for main content
			BoxView translucence = new BoxView { BackgroundColor = ColorPalette.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Opacity = 0.7 };

			//top image
			var imageTop = new Image { Source = ImageSource.FromResource ("DalleVik.Portable.Resources.GaugesBackground.png"), VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Aspect = Aspect.AspectFill };

			//button to navigate away to external link
			var button = new ButtonWithTextAndIcon
				(ButtonWithTextAndIconTextAlignment.Left, true,
				     true,
				     true,
				     true) {				
				ButtonLabelText = "LEARN MORE ABOUT THE LINK",
				ButtonIconImageSource = ImageSource.FromResource ("DalleVik.Portable.Resources.IconExitApp.png"),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.End
			};

			// Binds to the page model's NavigateToUrlCommand via the binding context the button
			// gets once it is in the page's tree, so taps do nothing until that context is a
			// GaugesPageModel.
			button.SetBinding (ButtonWithTextAndIcon.ButtonTappedCommandProperty, (GaugesPageModel vm) => vm.NavigateToUrlCommand);

			StackLayout pnlButton = new StackLayout() { VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.Fill, Padding = new Thickness(15), Children = { button } };

			var imageCenter = new Image { Source = ImageSource.FromResource ("DalleVik.Portable.Resources.GaugesPromo.png"), VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Aspect = Aspect.AspectFit };

			//top level conteiner for layour
			var container = new AbsoluteLayout () { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, 
				Padding = new Thickness (0) };

			//frames are top down
			AbsoluteLayout.SetLayoutFlags (translucence, AbsoluteLayoutFlags.All);
			// With every flag proportional, bounds (0, 0, 1, 1) stretch the layer over the whole
			// layout.
			AbsoluteLayout.SetLayoutBounds (translucence, new Rectangle (0, 0, 1, 1));	

			AbsoluteLayout.SetLayoutFlags (imageTop, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds (imageTop, new Rectangle (0, 0, 1, 1));	

			AbsoluteLayout.SetLayoutFlags (imageCenter, AbsoluteLayoutFlags.All);
			// Proportional Y places the top at (parent height − child height) × 0.2; for a
			// 1000-high layout the image is 800 high and starts at 40.
			AbsoluteLayout.SetLayoutBounds (imageCenter, new Rectangle (0.5, 0.2, 0.9, 0.8));		
			AbsoluteLayout.SetLayoutFlags (pnlButton, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);
			// Only position is proportional, so the panel keeps its natural size; X .5 centers it
			// and Y 1 sets its bottom on the layout's bottom edge.
			AbsoluteLayout.SetLayoutBounds (pnlButton, new Rectangle (.5, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

			// ORV shows the full-bleed image as its backdrop; other SKUs get the 70% opaque white
			// box instead.
			if (AppConfig.AppSku == AppSku.ORV) {				
				container.Children.Add (imageTop);
			} else {
				container.Children.Add (translucence);
			}

			// Add order sets z-order, so the promo image and then the button draw above the
			// backdrop.
			container.Children.Add (imageCenter);

			container.Children.Add (pnlButton);

			this.Content = container;
		}
	}
}
