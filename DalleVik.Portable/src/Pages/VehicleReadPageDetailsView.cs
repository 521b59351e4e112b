/*
 * Shows a vehicle's detail rows with an italic gray disclaimer beneath them. Neither part sets its
 * own binding context. The list and the disclaimer's visibility bind to a VehicleReadPageModel
 * context that this view must receive from its parent, while each row binds to one
 * VehicleViewModel item.
 */
using System.Linq.Expressions;
using Xamarin.Forms;
using XLabs.Forms.Controls;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
	public class VehicleReadPageDetailsView : StackLayout
	{
		Style styleItalicized;
		public VehicleReadPageDetailsView ()
		{
			this.styleItalicized = new Style (typeof(Label)) {
				Setters = {
					new Setter { Property = Label.TextColorProperty, Value = ColorPalette.Gray },
					new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Italic}
				}
			};

			var disclamer = new Label {
				Style = styleItalicized,
				FontSize = Device.GetNamedSize (NamedSize.Micro, typeof(Label)),
				Text = "Promotional coverage may exist in addition to stock warranty.\nPlease contact your dealer for additional information."
			};

			// Each row puts Title in the main text and Description below it, with no disclosure
			// indicator, because tapping a row does nothing but clear the selection.
			var vehicleDetailsCellTemplate = new DataTemplate (() => new ExtendedTextCell ());
			vehicleDetailsCellTemplate.SetBinding<VehicleReadPageModel.VehicleViewModel> (ExtendedTextCell.DetailProperty, vm => vm.Description);
			vehicleDetailsCellTemplate.SetBinding<VehicleReadPageModel.VehicleViewModel> (ExtendedTextCell.TextProperty, vm => vm.Title);
			vehicleDetailsCellTemplate.SetValue(ExtendedTextCell.DetailLocationProperty, XLabs.Enums.TextCellDetailLocation.Bottom);
			vehicleDetailsCellTemplate.SetValue(ExtendedTextCell.ShowDisclosureProperty, false);

			var vehicleDetailsListView = new ListView {
				HorizontalOptions = LayoutOptions.Fill,
				BackgroundColor = ColorPalette.SemiTransparent,
				ItemTemplate = vehicleDetailsCellTemplate,
				Footer = string.Empty
			};
			// Clearing SelectedItem after a tap keeps a row from staying highlighted, since the
			// rows carry no action of their own.
			vehicleDetailsListView.ItemTapped += (sender, e) => 
			{
				if(e == null)
					return;
				((ListView)sender).SelectedItem = null;
			};

			vehicleDetailsListView.SetBinding<VehicleReadPageModel> (ListView.ItemsSourceProperty, vm => vm.VehicleDetailsCollection);

			var detailsStack = new StackLayout {
				VerticalOptions = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Spacing = 0,
				Padding = new Thickness(15, 0, 15, 5),
				Children = {
					disclamer
				}
			};
				
			// The page model's flag shows or hides the disclaimer as a whole, while the list above
			// stays visible either way.
			detailsStack.SetBinding<VehicleReadPageModel> (StackLayout.IsVisibleProperty, vm => vm.ShowVehicleDetailsDisclaimerText);

			Children.Add(vehicleDetailsListView);
			Children.Add (detailsStack);

		}
	}
}
