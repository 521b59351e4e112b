/*
 * Builds a scrollable details panel for a point of interest, with typed bindings that expect a
 * PointOfInterestDrawerViewModel as the inherited binding context. Address, email, phone and
 * website go to a ContactView sized from the display's width. Opening hours appear below as two
 * side-by-side text columns under a heading. The static HasDetailsToShow lets a caller check in
 * advance whether any address, email or phone exists before showing the panel.
 */
using System.Linq.Expressions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using Splat;
using Xamarin.Forms;
using XLabs.Platform.Device;

namespace DalleVik.Portable.Pages
{
	public class PointOfInterestDetailsView : ScrollView, IEnableLogger
	{
		public PointOfInterestDetailsView(IDisplay display)
		{
			Padding = new Thickness(0, 15, 0, 0);
			HorizontalOptions = LayoutOptions.Fill;
			VerticalOptions = LayoutOptions.FillAndExpand;	

			// The width comes from IDeviceExtension.DipWidth applied to the injected display, so
			// the contact block is sized against the screen rather than this view's own measured
			// width.
			var controlContainerPoiContact = new ContactView(true, IDeviceExtension.DipWidth(display));
			controlContainerPoiContact.SetBinding(ContactView.AddressProperty, (PointOfInterestDrawerViewModel vm) => vm.PointOfInterest.Address);
			controlContainerPoiContact.SetBinding(ContactView.EmailProperty, (PointOfInterestDrawerViewModel vm) => vm.PointOfInterest.Email);
			controlContainerPoiContact.SetBinding(ContactView.PhoneProperty, (PointOfInterestDrawerViewModel vm) => vm.PointOfInterest.Phone);
			controlContainerPoiContact.SetBinding(ContactView.WebsiteProperty, (PointOfInterestDrawerViewModel vm) => vm.PointOfInterest.Website);

			var labelHours = new Label
			{
				FontFamily = CustomFontFamily.RegularBold,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				Text = "Hours of Operation:",
			};

			// Only the heading's visibility follows HasData; the two column labels below always
			// stay in the layout and show whatever DayColumn and HoursColumn contain.
			labelHours.SetBinding(Label.IsVisibleProperty, (PointOfInterestDrawerViewModel vm) => vm.PointOfInterest.Hours.HasData);

			var labelDayColumn = new Label
			{
				FontFamily = CustomFontFamily.RegularMedium,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				XAlign = TextAlignment.Start
			};
			// Days and times are separate labels pushed to opposite edges, so each day lines up
			// with its hours only while both column strings break into matching lines.
			labelDayColumn.SetBinding(Label.TextProperty, (PointOfInterestDrawerViewModel vm) => vm.PointOfInterest.Hours.DayColumn);

			var labelHoursColumn = new Label
			{
				FontFamily = CustomFontFamily.RegularMedium,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				HorizontalOptions = LayoutOptions.EndAndExpand,
				XAlign = TextAlignment.End
			};
			labelHoursColumn.SetBinding(Label.TextProperty, (PointOfInterestDrawerViewModel vm) => vm.PointOfInterest.Hours.HoursColumn);

			var controlContainerPoiHours = new StackLayout ()
				{
					Spacing = 0,
					Padding = new Thickness(0),
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.Start,
					Children = 
					{
						labelDayColumn,
						labelHoursColumn
					}

				};
			
			// Children stack in this order: contact block, hours heading, then the two-column
			// hours row, inset 15 units on the left and right.
			Content = new StackLayout ()
				{
					Spacing = 0,
					Padding = new Thickness(15, 0, 15, 0),
					Orientation = StackOrientation.Vertical,
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.Fill,
					Children = 
					{
						controlContainerPoiContact,
						labelHours,
						controlContainerPoiHours
					}
				};
		}

		public static bool HasDetailsToShow(PointOfInterestDrawerViewModel viewModel)
		{
			// A null view model or a null PointOfInterest both give false. Website and hours are
			// never checked, so a point that has only a website or only hours also gives false. An
			// Address object counts only when its AddressFormatted is non-empty.
			var poi = viewModel == null ? null : viewModel.PointOfInterest;
			return poi != null && ((poi.Address != null && !string.IsNullOrEmpty (poi.Address.AddressFormatted)) || !string.IsNullOrEmpty (poi.Email) || !string.IsNullOrEmpty (poi.Phone));
		}

		StackLayout GetSplitRow(Label labelLeft, Label labelRight)
		{
			labelLeft.HorizontalOptions = LayoutOptions.StartAndExpand;
			labelLeft.XAlign = TextAlignment.Start;
			labelRight.HorizontalOptions = LayoutOptions.EndAndExpand;
			labelRight.XAlign = TextAlignment.End;
			return new StackLayout () { 
					HorizontalOptions = LayoutOptions.Fill, 
					VerticalOptions = LayoutOptions.Start,
					Orientation = StackOrientation.Horizontal,
					Children = {
						labelLeft, labelRight
					}
				};
		}
			
	}
}
