using Xamarin.Forms;

using XLabs.Platform.Device;

using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
	// -------------------------------------------------------------
	// Title: OfflineMapDrawerView
	// Description: A drawer to show if the user would like to go to the
	//				offline map manager
	// -------------------------------------------------------------
	public class OfflineMapDrawerView : DrawerView
	{
		// ---------------------------------------
		// Name: CreateSummaryStack
		// Inputs: None
		// Returns: StackLayout
		// Description: Creates and returns a single UI View with the following
		//				two properties: a Label containing some information text
		//				about this view and 2 Buttons to select the answer. 
		// ---------------------------------------
		protected override StackLayout CreateSummaryStack()
		{
			// ------------------------
			// Create the Label
			// ------------------------
			var questionContainerLabel = new Label
			{
				Text = "Would you like to download a map for offline use?\n\n" + AppConfig.AppDisplayName + " lets you take maps with you into areas where you may not have cell coverage.",
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				FontFamily = CustomFontFamily.RegularBold,
				TextColor = ColorPalette.White,
				XAlign = TextAlignment.Center,
			};

			// ------------------------
			// Create the Buttons
			var yesButton = new Button
			{
				Text = " YES! ",
				HorizontalOptions = LayoutOptions.FillAndExpand,
				StyleId = "btnYes"
            };
            // The binding path is resolved against the drawer's BindingContext, so it only takes
            // effect when that context is an OfflineMapDrawerViewModel; otherwise the button has
            // no command.
            yesButton.SetBinding(Button.CommandProperty, (OfflineMapDrawerViewModel vm) => vm.ShowOfflineMapManager);

            // "LATER" binds to a separate command from "YES!", so declining is handled by the view
            // model rather than by simply closing the drawer here.
            var noButton = new Button
			{
				Text = "LATER",
				HorizontalOptions = LayoutOptions.FillAndExpand,
				StyleId = "btnLater"
			};
            noButton.SetBinding(Button.CommandProperty, (OfflineMapDrawerViewModel vm) => vm.DontShowOfflineMapManager);

            // ------------------------
			// Create the Button container
			var buttonContainerStackLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 10,
				Padding = new Thickness(0, 8),
			};
			// Children are laid out left to right in insertion order, so YES stays on the left and
			// LATER on the right; both use FillAndExpand so they split the row evenly.
			buttonContainerStackLayout.Children.Add(yesButton);
			buttonContainerStackLayout.Children.Add(noButton);

            // ------------------------
            // Create the inner text container
            var innerContentStackLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Padding = new Thickness(0),
				Spacing = 0,
			};
			// The question label sits above the buttons because StackLayout stacks children in the
			// order they are added.
			innerContentStackLayout.Children.Add(questionContainerLabel);
			innerContentStackLayout.Children.Add(buttonContainerStackLayout);

			// ------------------------
			// Create the Outer Container
			var outerContainerStackLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Padding = new Thickness(24, 8, 24, 0),
				BackgroundColor = ColorPalette.NavBarBackground,
				Spacing = 0,
			};
			// The outer layer carries the 24-point side padding and the nav bar background, while
			// the inner stack keeps zero padding and spacing so the text and buttons touch.
			outerContainerStackLayout.Children.Add(innerContentStackLayout);

			return outerContainerStackLayout;
		}

		// ---------------------------------------
		// Name: CreateDetailsScrollView
		// Inputs: None
		// Returns: ScrollView
		// Description: Creates and returns the details scroll view that would default to
		//				no content.
		// ---------------------------------------
		protected override ScrollView CreateDetailsScrollView()
		{
			// An empty ScrollView is returned instead of null, so the base drawer always has a
			// details view to lay out, painted in the same background as the summary.
			return new ScrollView { BackgroundColor = ColorPalette.NavBarBackground };
		}

		// ---------------------------------------
		// Name: CreateExtraContentScrollView
		// Inputs: None
		// Returns: ScrollView
		// Description: Creates and returns the extra content scroll view that would 
		//				default to no content.
		// ---------------------------------------
		protected override ScrollView CreateExtraContentScrollView()
		{
			// Same as the details view: an empty view in the summary colour so the drawer reads as
			// a single panel.
			return new ScrollView { BackgroundColor = ColorPalette.NavBarBackground };
		}

		// ---------------------------------------
		// Name: OfflineMapDrawerView (Constructor)
		// Inputs: IDisplay display
		// Returns: N/A
		// Description: OfflineMap drawer view constructor. Design the layout
		//				by calling the base view method LayoutDrawerView.
		// ---------------------------------------
		public OfflineMapDrawerView(IDisplay display) : base(display, string.Empty, string.Empty, false)
		{
			// Must run after the base constructor has stored the display, because the layout calls
			// back into the Create* overrides above.
			LayoutDrawerView();
		}
	}
}
