/*
 * Builds a bordered dealer card whose content comes entirely from bindings against the
 * BindingContext it receives. The card shows a dealer's name, distance and contact actions, and
 * optionally today's and weekly opening hours. The outer grid has an auto-height row for the top
 * content and a star row for the contact view. The top row holds two alternatives in the same
 * cell: a dealer-details grid shown when HasDealer is true, and a placeholder shown when it is
 * false. The static factories resolve the needed services from AppIoC.
 */
using DalleVik.Portable.Converters;
using DalleVik.Portable.Pages;
using DalleVik.Portable.Services;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;
using static DalleVik.Portable.ContactView;

namespace DalleVik.Portable.Controls
{
    public class DealerCellView : Grid
    {
        public DealerCellView(DeviceInformationServiceBase display, IMessagingService messagingService,
         ILocationService locationService, bool shouldShowAvailability = true)
        {
            BackgroundColor = ColorPalette.GrayDividerLine;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            // The one-unit padding over the gray background, with a white BoxView filling both
            // rows, leaves only a thin gray border visible around the card.
            Padding = new Thickness(1);
            Margin = new Thickness(15, 15, 15, 0);

            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Auto},
                new RowDefinition { Height = GridLength.Star}

            };
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = GridLength.Star }
            };

            RowSpacing = 0;
            ColumnSpacing = 0;

            // Limits the contact view to phone, address and info actions.
            var contactTypes = new[] { ContactType.Phone, ContactType.Address, ContactType.Info };

            var contactView = new ContactView(false, contactTypes, false, false, false)
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(15, 15, 15, 15)
            };

            // Paths are relative to the card's BindingContext, which must expose Dealer and
            // ShowInfoCommand for these values to appear.
            contactView
                .Bind(AddressProperty, "Dealer.Address")
                .Bind(PhoneProperty, "Dealer.Phone")
                .Bind(InfoCommandProperty, "ShowInfoCommand");
 
            var nameLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(15, 15, 15, 10),
                FontSize = FontHelper.BodyText,
                LineBreakMode = LineBreakMode.TailTruncation,
                WidthRequest = 0.35 * display.GetWidth()
            }.Bind(Label.TextProperty, "Dealer.Name", converter: new StringToTitleCaseConverter());

            var distanceLabel = new Label
            {
                TextColor = ColorPalette.TextGray,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 15, 15, 10),
                FontSize = FontHelper.BodyText
            }.Bind(Label.TextProperty, path: "Dealer.GeoCoordinate", converter: new DistanceToConverter(locationService));

            var white = new BoxView()
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Row 0 holds the name and distance labels, and row 1 holds the availability block,
            // which is added only when availability is enabled.
            var grid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition {Height = GridLength.Star},
                    new RowDefinition {Height = GridLength.Auto}
                }
            }.Bind(IsVisibleProperty, path: "HasDealer");

            grid.Children.Add(nameLabel, 0, 0);
            // Both labels share cell 0,0 and are kept apart only by their Start and End alignment.
            grid.Children.Add(distanceLabel, 0, 0);
       
            var notSelectedGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0,15,0,0),
                ColumnSpacing = 0,
                RowSpacing = 0,
                ColumnDefinitions = new ColumnDefinitionCollection() 
                {
                    new ColumnDefinition {Width = new GridLength(0.125, GridUnitType.Star) },
                    new ColumnDefinition {Width = new GridLength(0.11, GridUnitType.Star) }, 
                    new ColumnDefinition {Width = new GridLength(0.64, GridUnitType.Star) },
                    new ColumnDefinition {Width = new GridLength(0.125, GridUnitType.Star) },
                },
            }.Bind(IsVisibleProperty, path: "HasDealer", converter: new ReverseBooleanConverter());

            var image = new Image()
            {
                Source = "IconUnsavedBlack.png", 
                VerticalOptions = LayoutOptions.Center
            };

            var header = new Label
            {
                Text = StringResources.DealerCellViewPlaceholderHeader,
            };

            notSelectedGrid.Children.Add(image, 1, 0);
            notSelectedGrid.Children.Add(header, 2, 0);

            if (shouldShowAvailability)
            {
                // The visibility of today's row is bound here to IsShowingTodayHours.
                var todaysAvailability = TodaysHoursStatusGrid().Bind(IsVisibleProperty, path: "IsShowingTodayHours");
                var hours = new HoursOfOperationGrid
                {
                    Margin = new Thickness(0, 15, 0, 0)
                }.Bind(IsVisibleProperty, path: "Dealer.HasOperatingHours")
                .Bind(HoursOfOperationGrid.WeekHoursProperty, path: "Dealer.Hours");

                // The drawer and today's row both bind to ShowWeeklyHours, so the weekly hours
                // open and close in step with that property.
                var hoursSlideDrawer = DrawerSlideViewGenerator.CreateDrawerSlideView(hours).Bind(DrawerSlideView.IsShowingProperty, path: "ShowWeeklyHours");

                var availabilityStack = new StackLayout { Spacing = 0, Margin = new Thickness(15, 0) };

                // Hides the whole availability block while Dealer has no value.
                availabilityStack.Bind(IsVisibleProperty, path: "Dealer", converter : new ObjectHasValueConverter());

                availabilityStack.Children.Add(todaysAvailability);
                availabilityStack.Children.Add(hoursSlideDrawer);
                grid.Children.Add(availabilityStack, 0,1);
            }

            // The white BoxView is added first so it lies under every later child, and its row
            // span covers both rows.
            Children.Add(white, 0, 0);
            SetRowSpan(white, 2);
            // The details grid and the placeholder share cell 0,0, and their opposite HasDealer
            // bindings decide which one is shown.
            Children.Add(grid, 0, 0);
            Children.Add(notSelectedGrid, 0, 0);
            Children.Add(contactView, 0, 1);
        }

        /// <summary>
        /// Gives the same result as CreateWithAvailability(true).
        /// </summary>
        public static DealerCellView CreateDefault()
        {
            return new DealerCellView(AppIoC.Resolve<DeviceInformationServiceBase>(), AppIoC.Resolve<IMessagingService>(), AppIoC.Resolve<ILocationService>(), shouldShowAvailability: true);
        }

        public static DealerCellView CreateWithAvailability(bool shouldShowAvailability)
        {
            return new DealerCellView(AppIoC.Resolve<DeviceInformationServiceBase>(), AppIoC.Resolve<IMessagingService>(), AppIoC.Resolve<ILocationService>(), shouldShowAvailability);
        }

        /// <summary>
        /// Builds today's status row. Unlike the card's other bindings, these paths have no Dealer
        /// prefix, so they resolve directly on the BindingContext.
        /// </summary>
        protected Grid TodaysHoursStatusGrid()
        {
            var hoursGrid = new Pages.TodaysHoursStatusGrid();

            hoursGrid.Bind(IsVisibleProperty, path: "HasOperatingHours");
            hoursGrid
                .Bind(Pages.TodaysHoursStatusGrid.StatusTextProperty, path: "TodaysStatus")
                .Bind(Pages.TodaysHoursStatusGrid.HoursTextProperty, path: "TodaysHours")
                .Bind(Pages.TodaysHoursStatusGrid.HoursVisibleProperty, path: "IsOpenToday")
                .Bind(Pages.TodaysHoursStatusGrid.ShowHoursProperty, path: "ShowWeeklyHours");


            // The tap recognizer is attached to the whole status grid, so a tap anywhere on it
            // runs ToggleHoursCommand from the BindingContext.
            var tapRecognizer = new TapGestureRecognizer();

            tapRecognizer.Bind(TapGestureRecognizer.CommandProperty, path: "ToggleHoursCommand");

            hoursGrid.GestureRecognizers.Add(tapRecognizer);
            return hoursGrid;
        }
    }
}
