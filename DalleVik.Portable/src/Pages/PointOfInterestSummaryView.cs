/*
 * Builds the summary header of a point-of-interest drawer: one padded grid showing the point's
 * name, an offline notice and its contact details, all bound to the drawer view model's
 * PointOfInterest. The bindings are typed expressions, so they resolve against whatever
 * BindingContext this view later receives. The constructor's viewModel argument is used directly
 * only for the Android close command.
 */
using Xamarin.Forms;
using XLabs.Platform.Device;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
	public class PointOfInterestSummaryView : StackLayout
	{
		/// <summary>
		/// Kept so the close button can reach CloseDrawerCommand.
		/// </summary>
		PointOfInterestDrawerViewModel viewModel;

		#region Constructors

		public PointOfInterestSummaryView (IDisplay display, PointOfInterestDrawerViewModel viewModel)
		{
			this.viewModel = viewModel;

			//Self
			this.HorizontalOptions = LayoutOptions.Fill;
			this.VerticalOptions = LayoutOptions.Start;
			this.BackgroundColor = ColorPalette.LightGray;
			this.Spacing = 0;
			this.Padding = 0;

			//Name
			var txtName = new Label
				{
					FontAttributes = FontAttributes.Bold,
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					LineBreakMode = LineBreakMode.WordWrap,
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.CenterAndExpand,
				};
			txtName.SetBinding(Label.TextProperty, (PointOfInterestDrawerViewModel vm) => vm.PointOfInterest.Name);

			//Offline Source
			var txtOffline = new Label
				{
					Text = "No internet connection - limited information is available.",
					FontAttributes = FontAttributes.Italic,
					LineBreakMode = LineBreakMode.WordWrap,
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.CenterAndExpand,
				};
			// The notice is visible only while OfflineSource is true; its text is fixed.
			txtOffline.SetBinding(Label.IsVisibleProperty, (PointOfInterestDrawerViewModel vm) => vm.PointOfInterest.OfflineSource);

			//Exit button - Android only.
			Grid gridExit = null;
			// Only Android gets a close button. Elsewhere gridExit stays null, and the Auto-width
			// right column has nothing to size.
			if (Device.OS == TargetPlatform.Android)
			{
				string image = "DalleVik.Portable.Resources.ButtonCloseX.png";
				// Tapping the 22 by 22 image runs the view model's CloseDrawerCommand.
				gridExit = DrawerView.CreateTappableGrid (image, new Size (22, 22), this.viewModel.CloseDrawerCommand);
			}

			//Contact information
			var viewContact = new ContactView (false, display.DipWidth(), 3);
			// ContactView receives the screen width from the injected display in
			// device-independent units. Each of its four properties is bound to a PointOfInterest
			// member.
			viewContact.SetBinding(ContactView.AddressProperty, (PointOfInterestDrawerViewModel vm) => vm.PointOfInterest.Address);
			viewContact.SetBinding(ContactView.CoordinateProperty, (PointOfInterestDrawerViewModel vm) => vm.PointOfInterest.GeoCoordinate);
			viewContact.SetBinding(ContactView.PhoneProperty, (PointOfInterestDrawerViewModel vm) => vm.PointOfInterest.Phone);
			viewContact.SetBinding(ContactView.WebsiteProperty, (PointOfInterestDrawerViewModel vm) => vm.PointOfInterest.Website);

			//Summary grid
			var grid = new Grid
				{
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.Start,
					Padding = new Thickness (15, 15, 15, 0),
					RowDefinitions = {
						new RowDefinition { Height = GridLength.Auto },
						new RowDefinition { Height = GridLength.Auto },
						new RowDefinition { Height = GridLength.Auto }
					},
					ColumnDefinitions = {
						new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }, 
						new ColumnDefinition { Width = GridLength.Auto }
					}
				};

			//Add items to our grid
			grid.Children.Add (txtName, 0, 0);
			// Children.Add(view, left, right, top, bottom) uses exclusive ends, so this spans
			// columns 0 and 1 in row 1. The contact view spans both columns in row 2 the same way.
			grid.Children.Add (txtOffline, 0, 2, 1, 2);
			if (gridExit != null)
				grid.Children.Add (gridExit, 1, 0);
			grid.Children.Add (viewContact, 0, 2, 2, 3);

			//Add grid to self
			this.Children.Add (grid);
		}

		#endregion
	}
}
