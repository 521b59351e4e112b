/*
 * Builds a scrollable pane with one bordered text entry bound to the waypoint's description, which
 * loses focus when the drawer view model reports it is closing.
 */
using Xamarin.Forms;
using XLabs.Platform.Device;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
	public class WaypointDetailsView : ScrollView
	{
		public WaypointDetailsView (IDisplay display, WaypointDrawerViewModel viewModel)
		{
			Padding = new Thickness (0, 15, 0, 0);
			HorizontalOptions = LayoutOptions.Fill;
			VerticalOptions = LayoutOptions.FillAndExpand;

			var entry = new CustomFontEntry {
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = ColorPalette.White,
				HasBorder = true,
				StyleId = "txtWaypointDescription"
			};
			// The binding resolves against the inherited BindingContext, not the viewModel
			// argument, which is used only for the closing notification.
			entry.SetBinding<WaypointDrawerViewModel> (Entry.TextProperty, vm => vm.Waypoint.Description);

			viewModel.PropertyChanged += (sender, e) => {
				// Matching is by the literal property name string, so renaming IsClosing in the
				// view model silently stops this.
				if (e.PropertyName == "IsClosing") {
					entry.Unfocus();
				}
			};

			var layout = new  StackLayout {
				Spacing = 4,
				Padding = new Thickness(15, 0, 15, 0),
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			layout.Children.Add (entry);
			Content = layout;
		}
	}
}
