/*
 * Builds the expanded dealer panel entirely in code, binding every child to the
 * DealerDrawerViewModel set as BindingContext. Top to bottom it stacks a border line, today's
 * hours row, a slide-out weekly hours grid, contact details and a product-lines label. Tapping
 * today's row runs ToggleHoursCommand, and ShowWeeklyHours is bound both to the slide-out's
 * IsShowing and to the row's ShowHours, so one flag drives both.
 */
using System.Reactive.Linq;
using Xamarin.Forms;
using DalleVik.Portable.Models;
using DalleVik.Portable.ViewModels;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Controls;
using Splat;
using DalleVik.Portable.Services;
using System.Reactive.Threading.Tasks;

namespace DalleVik.Portable.Pages
{
    public class DealerDetailsView : StackLayout, IEnableLogger
	{
		public DealerDetailsView(DealerDrawerViewModel viewModel)
		{
			BindingContext = viewModel;
			// Despite the name, this value is also the bottom padding of the stack, while each
			// child takes it as its own left and right margin.
			var horizontalMargins = 25;
			Spacing = 15;
			Padding = new Thickness(0, 0, 0, horizontalMargins);

			var contactTypes = new[]
			{ 
				ContactType.Address, 
				ContactType.Email, 
				ContactType.Phone, 
				ContactType.Website
			};

			var todaysHoursStatusGrid = TodaysHoursStatusGrid();
			todaysHoursStatusGrid.Margin = new Thickness(horizontalMargins, 0);
			todaysHoursStatusGrid.SetBinding(VisualElement.IsVisibleProperty, nameof(DealerDrawerViewModel.IsShowingTodayHours));

			var weeklyHoursStatusGrid = new HoursOfOperationGrid();
			// The path becomes "CurrentDealer.Hours" and is resolved against the view model set as
			// BindingContext.
			weeklyHoursStatusGrid.SetBinding(HoursOfOperationGrid.WeekHoursProperty,
				 nameof(DealerDrawerViewModel.CurrentDealer) + "." + nameof(Dealer.Hours)
			);
			weeklyHoursStatusGrid.Margin = new Thickness(horizontalMargins, 0);
			// The weekly grid is wrapped in a slide view, and the wrapper, not the grid itself, is
			// what gets added as a child.
			var drawerViewAction = DrawerSlideViewGenerator.CreateDrawerSlideView(weeklyHoursStatusGrid);
			drawerViewAction.SetBinding(DrawerSlideView.IsShowingProperty, nameof(DealerDrawerViewModel.ShowWeeklyHours));

			// Only the four types in contactTypes are shown, and the bindings below supply the
			// value for each of them.
			var dealerInfo = new ContactView(true, contactTypes, inDrawer: false)
			{
				Margin = new Thickness(horizontalMargins, 0)
			};

			dealerInfo.SetBinding(ContactView.AddressProperty,
								  nameof(DealerDrawerViewModel.CurrentDealer) + "." + nameof(Dealer.Address));

			dealerInfo.SetBinding(ContactView.EmailProperty,
								  nameof(DealerDrawerViewModel.CurrentDealer) + "." + nameof(Dealer.Email));

			dealerInfo.SetBinding(ContactView.PhoneProperty,
								  nameof(DealerDrawerViewModel.CurrentDealer) + "." + nameof(Dealer.Phone));

			dealerInfo.SetBinding(ContactView.WebsiteProperty,
								  nameof(DealerDrawerViewModel.CurrentDealer) + "." + nameof(Dealer.Website));

			var offroadLabel = new Label
			{
				FontAttributes = FontAttributes.Bold,
				Margin = new Thickness(horizontalMargins, 0)
			};
			offroadLabel.SetBinding(Label.TextProperty, nameof(DealerDrawerViewModel.ProductLines));
			offroadLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(DealerDrawerViewModel.IsOffroad));

			var lineBorder = new BorderLine
			{
				Margin = 0,
				VerticalOptions = LayoutOptions.Start
			};
			// Children are added in display order, with the border line first so that it sits
			// above the hours row.
			Children.Add(lineBorder);

			Children.Add(todaysHoursStatusGrid);
			Children.Add(drawerViewAction);
			Children.Add(dealerInfo);
			Children.Add(offroadLabel);
		}

		protected Grid TodaysHoursStatusGrid()
		{
			var todaysHoursStatusGrid = new TodaysHoursStatusGrid();

			todaysHoursStatusGrid.SetBinding(Pages.TodaysHoursStatusGrid.StatusTextProperty, nameof(DealerDrawerViewModel.TodaysStatus));
			todaysHoursStatusGrid.SetBinding(Pages.TodaysHoursStatusGrid.HoursTextProperty, nameof(DealerDrawerViewModel.TodaysHours));
			todaysHoursStatusGrid.SetBinding(Pages.TodaysHoursStatusGrid.HoursVisibleProperty, nameof(DealerDrawerViewModel.IsOpenToday));
			todaysHoursStatusGrid.SetBinding(Pages.TodaysHoursStatusGrid.ShowHoursProperty, nameof(DealerDrawerViewModel.ShowWeeklyHours));

			var tapGesture = new TapGestureRecognizer();
			// The command is bound rather than assigned, so a tap always runs the
			// ToggleHoursCommand of the current BindingContext.
			tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(DealerDrawerViewModel.ToggleHoursCommand));
			todaysHoursStatusGrid.GestureRecognizers.Add(tapGesture);
			return todaysHoursStatusGrid;
		}
	}
}
