/*
 * Builds the drawer's summary header: a grid row with an editable waypoint name, a tappable
 * more-menu icon and, on Android only, a close icon. The name entry binds to the inherited
 * BindingContext and unfocuses when the view model raises IsClosing.
 */
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using XLabs.Platform.Device;

namespace DalleVik.Portable.Pages
{
	public class WaypointSummaryView : StackLayout
	{
		private WaypointDrawerViewModel viewModel;

		public WaypointSummaryView (IDisplay display, WaypointDrawerViewModel viewModel)
		{
			this.viewModel = viewModel;

			// set've got padding, set it on our content area rather than here, this container needs to be maximized
			HorizontalOptions = LayoutOptions.FillAndExpand;
			VerticalOptions = LayoutOptions.Start;
			Spacing = 0;
			Padding = 0;

			var name = new CustomFontEntry {
				HasBorder = true,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				StyleId = "txtWaypointName",
			};


			name.SetBinding<WaypointDrawerViewModel> (Entry.TextProperty, vm => vm.Waypoint.Name);
			viewModel.PropertyChanged += (sender, e) => {
				if (e.PropertyName == "IsClosing") {
					name.Unfocus();
				}
			};
			// The image is named by its embedded resource path; CreateTappableGrid wraps it at
			// 22x22 and wires the tap to ShowMoreMenuCommand.
			var imgMore = "DalleVik.Portable.Resources.IconMore.png";
			var imgMoreGrid = DrawerView.CreateTappableGrid(imgMore, new Size(22, 22), viewModel.ShowMoreMenuCommand);

			var grid = new Grid() {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Padding = new Thickness(15, 15, 15, 0)
			};
			grid.RowDefinitions.Add (new RowDefinition (){
				Height = new GridLength(1, GridUnitType.Star),
			});
			// Column 0 takes all leftover width for the name; the two Auto columns size to the
			// icons, so off Android the third column stays empty and collapses to zero width.
			grid.ColumnDefinitions.Add (new ColumnDefinition (){
				Width = new GridLength(1, GridUnitType.Star),
			});
			grid.ColumnDefinitions.Add (new ColumnDefinition (){
				Width = GridLength.Auto
			});
			grid.ColumnDefinitions.Add (new ColumnDefinition (){
				Width = GridLength.Auto
			});

			grid.Children.Add (name,0,0);
			grid.Children.Add (imgMoreGrid,1,0);
			// Only Android adds an explicit close icon, tagged btnClose through StyleId.
			if (Device.OS == TargetPlatform.Android) {
				var imgClose = "DalleVik.Portable.Resources.ButtonCloseX.png";
				var imgCloseGrid = DrawerView.CreateTappableGrid (imgClose, new Size (22, 22), viewModel.CloseDrawerCommand);

				imgCloseGrid.StyleId = "btnClose";
				grid.Children.Add (imgCloseGrid,2,0);
			}

			Children.Add (grid);
		}
	}
}
