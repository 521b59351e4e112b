/*
 * Builds the shared layout for guest-facing pages: a translucent black overlay, a centered screen
 * image, a terrain footer image and a bottom-centered dialog with a login label and button. The
 * constructor creates the label and button, subclasses can replace them through the protected
 * properties, and DrawPageView styles whichever instances are current and places them in an
 * AbsoluteLayout. The footer's vertical offset depends on platform, screen width and idiom.
 */
using System.Linq;
using Xamarin.Forms;
using XLabs.Platform.Device;

namespace DalleVik.Portable
{
	public class GuestPropPageBase:ContentPageBase
	{
		/// <summary>
		/// Supplies the screen width in device-independent units that DrawPageView uses to choose
		/// the footer offset.
		/// </summary>
		IDisplay display;
		public GuestPropPageBase(IDisplay display):base()
		{
			this.BackgroundPlates= DalleVik.Portable.Background.GetBackgroundStandard();
			this.display = display;
			this.LoginLabel = new Label();
			// Created here so DrawPageView can style them without null checks, unless a subclass
			// later assigns null.
			this.LoginButton = new Button();
		}
		private Button loginButton;
		protected Button LoginButton 	
		{
			get 
			{
				return loginButton;
			} 
			set 
			{
				// Assigning the same instance again returns early, so no change notification is
				// raised.
				if (loginButton == value){
					return;
				}
				loginButton = value;
				OnPropertyChanged("LoginButton");
			}
		}
		private Label loginLabel;
		protected Label LoginLabel 	
		{
			get 
			{
				return loginLabel;
			} 
			set 
			{
				if (loginLabel == value){
					return;
				}
				loginLabel = value;
				OnPropertyChanged("LoginLabel");
			}
		}
		/// <summary>
		/// screenImage is loaded as a file, but terainImage is loaded as an embedded resource, so
		/// the two names must point to different kinds of asset.
		/// </summary>
		protected  AbsoluteLayout DrawPageView(string screenImage, string terainImage )
		{
			this.Padding = new Thickness (0, 0, 0, 0);	
			var width = this.display.DipWidth();
			var background = new Image
			{
				Source = ImageSource.FromFile(screenImage),
				HorizontalOptions = Xamarin.Forms.LayoutOptions.Center,
				VerticalOptions=Xamarin.Forms.LayoutOptions.Center
			};
			// OnPlatform takes iOS, Android and Windows Phone values in that order: 150 on iOS,
			// 100 elsewhere.
			var footerImage = new Image 
			{
				Source = ImageSource.FromResource(terainImage),
				VerticalOptions=LayoutOptions.EndAndExpand,
				Aspect=Aspect.AspectFit,
				TranslationY=Device.OnPlatform(150,100,100)
			};
			// A screen 320 units wide or narrower uses 100 on every platform. The tablet check
			// runs afterwards, so 250 applies to tablets whatever their width.
			if (width<=320)
			{
				footerImage.TranslationY=Device.OnPlatform(100,100,100);	
			}
			if(Device.Idiom==TargetIdiom.Tablet)
			{
				footerImage.TranslationY=250;
			}
			var overlayView=new BoxView()
			{
				Color=ColorPalette.Black,
				Opacity=0.4,
				HorizontalOptions=LayoutOptions.FillAndExpand,
				VerticalOptions=LayoutOptions.FillAndExpand
			};
			this.LoginLabel.FontAttributes=FontAttributes.Bold;
			this.LoginLabel.FontSize=Device.GetNamedSize(NamedSize.Large, typeof(Label));
			this.LoginLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
			this.LoginLabel.VerticalOptions = LayoutOptions.Center;
			this.LoginLabel.TextColor = ColorPalette.Black;
			this.LoginLabel.XAlign = TextAlignment.Center;
			this.LoginLabel.WidthRequest=300;
			var loginCancelTextSize=Device.OnPlatform<double>(
				Device.GetNamedSize (NamedSize.Medium, typeof(Button)),
				Device.GetNamedSize (NamedSize.Small, typeof(Button)),
				Device.GetNamedSize (NamedSize.Small, typeof(Button))
			);
			this.LoginButton.FontAttributes = FontAttributes.Bold;
			this.LoginButton.FontSize = loginCancelTextSize;
			this.LoginButton.BackgroundColor=ColorPalette.PrimaryAppColor;
			this.LoginButton.TextColor = ColorPalette.White;
			this.LoginButton.VerticalOptions=LayoutOptions.Center;
			var dialougeContent = new StackLayout
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Orientation = StackOrientation.Vertical,
				Padding=new Thickness(10,20),
				Spacing=20,
				Children = {
					this.LoginLabel,this.LoginButton
				}
			};
			var views = new AbsoluteLayout 
			{
				VerticalOptions=LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding=new Thickness(0,0,0,0),
			};
			// The order in which children are added sets their stacking. The overlay is at the
			// back and the dialog is drawn on top.
			AbsoluteLayout.SetLayoutFlags (overlayView, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds (overlayView, new Rectangle (0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags (background, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds (background, new Rectangle (0.5, 0.5, 0.9, 0.9));
			AbsoluteLayout.SetLayoutFlags (footerImage, AbsoluteLayoutFlags.All);
			// The footer fills the whole layout and is then shifted down by its TranslationY.
			AbsoluteLayout.SetLayoutBounds (footerImage, new Rectangle (0, 1, 1, 1));
			AbsoluteLayout.SetLayoutFlags (dialougeContent, AbsoluteLayoutFlags.PositionProportional);
			// A proportional position of (0.5, 1) centers the dialog horizontally and puts its
			// bottom edge at the layout's bottom, sized to its content.
			AbsoluteLayout.SetLayoutBounds (dialougeContent, new Rectangle(0.5, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			views.Children.Add (overlayView);
			views.Children.Add (background);
			views.Children.Add (footerImage);
			views.Children.Add (dialougeContent);
			return views;
		}
	}
}
