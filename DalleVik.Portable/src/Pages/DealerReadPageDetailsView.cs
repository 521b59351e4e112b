/*
 * Builds a light gray vertical panel that shows a dealer's name, contact details, product lines
 * and opening hours, all filled through bindings to DealerReadPageModel. The bindings name no
 * source, so they resolve against the BindingContext that this view receives or inherits from its
 * parent. GetSplitRow builds the left/right label pairs by pushing one label to each edge of a
 * horizontal row. The constructor then stacks those rows inside a padded inner layout.
 */
using Xamarin.Forms;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
	public class DealerReadPageDetailsView : StackLayout
	{
		public DealerReadPageDetailsView (double dipWidth)	
		{
			BackgroundColor = ColorPalette.LightGray;
			Orientation = StackOrientation.Vertical;
			HorizontalOptions = LayoutOptions.Fill;
			VerticalOptions = LayoutOptions.FillAndExpand;

			var labelName = new Label () {
				YAlign = TextAlignment.Center, 
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				FontFamily = CustomFontFamily.ItalicBlack
			};
				
			var switchPreferredDealer = new Switch {
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
				};
			switchPreferredDealer.SetBinding(Switch.IsToggledProperty, (DealerReadPageModel vm) => vm.IsPreferredDealer, BindingMode.TwoWay);

			var distanceLabel = new Label () {
				YAlign = TextAlignment.Center, 
				FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)) ,
				Text = string.Empty,
				TextColor =  Color.Gray
			};

			// The name sits at the left edge and the distance label at the right; passing null
			// appends no third control.
			var labelPreferredDealer = GetSplitRow (labelName, distanceLabel, null);

			var viewContactInfo = new ContactView (true, dipWidth);
			// Each contact field is read through vm.Dealer, so these show values only once the
			// page model has a Dealer.
			viewContactInfo.SetBinding(ContactView.AddressProperty, (DealerReadPageModel vm) => vm.Dealer.Address);
			viewContactInfo.SetBinding(ContactView.EmailProperty, (DealerReadPageModel vm) => vm.Dealer.Email);
			viewContactInfo.SetBinding(ContactView.PhoneProperty, (DealerReadPageModel vm) => vm.Dealer.Phone);
			viewContactInfo.SetBinding(ContactView.WebsiteProperty, (DealerReadPageModel vm) => vm.Dealer.Website);
  
			var productLines = new Label () {
				FontFamily = CustomFontFamily.RegularHeavy,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
			};

			var break1 = new Label()
				{
					HeightRequest=10
				}
				;
			var break2 = new Label()
				{
					HeightRequest=10
				};
			// Two empty labels of height 10 in one row act as a spacer between the product lines
			// and the hours block.
			var morebreaks = GetSplitRow (break1, break2, null);

			var labelHoursTitle = new Label () {
			   	FontFamily = CustomFontFamily.RegularBold,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				Text = "Hours of Operation:"
			};
			// The hours title is hidden whenever Hours.HasData is false.
			labelHoursTitle.SetBinding(Label.IsVisibleProperty,(DealerReadPageModel vm) => vm.Dealer.Hours.HasData);
			var labelHoursLeft = new Label () {
				FontFamily = CustomFontFamily.RegularMedium, 
			 	FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
			};

			var labelHoursRight = new Label () {
				FontFamily = CustomFontFamily.RegularMedium, 
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
			};
			// Day names align left and times align right, so each day lines up with its hours only
			// if both columns have the same number of lines.
			var labelHours = GetSplitRow(labelHoursLeft,labelHoursRight,null);
			var stackLabel = new StackLayout () {
				Spacing = 0,
				Padding = new Thickness(15,15,15,15),
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill
			};

			//bindings

			labelName.SetBinding(Label.TextProperty, (DealerReadPageModel vm) => vm.Dealer.Name);
			labelHoursLeft.SetBinding(Label.TextProperty, (DealerReadPageModel vm) => vm.Dealer.Hours.DayColumn);
			labelHoursRight.SetBinding(Label.TextProperty, (DealerReadPageModel vm) => vm.Dealer.Hours.HoursColumn);
			productLines.SetBinding(Label.TextProperty,(DealerReadPageModel vm) => vm.ProductLines);

			//Add to root control

			stackLabel.Children.Add (labelPreferredDealer);
			stackLabel.Children.Add (viewContactInfo);
			stackLabel.Children.Add (productLines);
			stackLabel.Children.Add (morebreaks);
			stackLabel.Children.Add (labelHoursTitle);
			stackLabel.Children.Add (labelHours);
			// Only the padded inner stack is a direct child, so the 15-unit padding surrounds
			// every section on the gray background.
			Children.Add (stackLabel);
		}
		/// <summary>
		/// Sets left and right alignment on both labels, places them in a horizontal row, and
		/// appends obj only when its runtime type is exactly Image or Switch; the passed labels are
		/// changed in place.
		/// </summary>
		StackLayout GetSplitRow(Label labelLeft, Label labelRight, object obj)
		{
			labelLeft.HorizontalOptions = LayoutOptions.StartAndExpand;
			labelLeft.XAlign = TextAlignment.Start;
			labelRight.HorizontalOptions = LayoutOptions.EndAndExpand;
			labelRight.XAlign = TextAlignment.End;

			var stackSplitRow = new StackLayout {
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Start,
				Orientation = StackOrientation.Horizontal,
				Children = {
					labelLeft,
					labelRight
				}
			};
			if (obj != null) {
				// This is an exact type comparison, so subclasses of Image or Switch and any other
				// type are not added.
				if (obj.GetType () == typeof(Image)) {
					stackSplitRow.Children.Add ((Image)obj);
				}
				if (obj.GetType () == typeof(Switch)) {
					stackSplitRow.Children.Add ((Switch)obj);
				}

			}
			return stackSplitRow;
		}

	}
}
