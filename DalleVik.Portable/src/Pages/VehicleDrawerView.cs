/*
 * Builds a top drawer for one tracked vehicle, showing a round coloured icon with its name, its
 * speed and time since its last location, its distance from the user, and a row of contact and
 * follow buttons. The constructor stores the view model and location service and builds the
 * contact buttons, then calls the inherited LayoutDrawerView. The overrides CreateSummary,
 * CreateDetails and CreateInnerGrid supply the drawer's pieces. Most labels bind by path against
 * the binding context the drawer passes down. The follow and group-details buttons are bound to
 * the injected view model directly.
 */
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class VehicleDrawerView : TopDrawerView
    {
        private const int PagePadding = 10;
        private ContactView contactView;
        private StackLayout drawerViewStack;
        private VehicleDrawerViewModel viewModel;
        private ILocationService locationService;

        public VehicleDrawerView(IMessagingService messagingService, INavigationService navigationService, IFeatureService featureService, VehicleDrawerViewModel viewModel, ILocationService locationService)
        {
            this.viewModel = viewModel;
            this.locationService = locationService;
            // This stack is only a placeholder; CreateSummary assigns a new stack to this field.
            drawerViewStack = new StackLayout();
            contactView = CreateContactViewButtons();
            DetailsText = StringResources.CombinedGroupRideVehicleLocatorDetailsText;
            ButtonsAndDetailsRowIsVisisble = true;
            IsCloseButtonVisible = true;
            // contactView and locationService are set before this call because CreateSummary,
            // which may run during layout, reads both of them.
            LayoutDrawerView();
        }

        protected override View CreateDetails()
        {
            return new VehicleDetailsView();
        }

        /// <summary>
        /// Starts from the base grid, then puts 10 between rows and removes all padding.
        /// </summary>
        protected override Grid CreateInnerGrid()
        {
            var grid = base.CreateInnerGrid();
            grid.RowSpacing = 10;
            grid.Padding = new Thickness(0, 0, 0, 0);
            return grid;
        }

        protected override View CreateSummary()
        {
            var imageGrid = new Grid
            {
                HeightRequest = 36,
                WidthRequest = 36,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
            };

            // CornerRadius 18 is half of the 36 size, so the button draws as a circle; no command
            // is set, so it serves as a coloured backdrop.
            var background = new Button
            {
                HeightRequest = 36,
                WidthRequest = 36,
                CornerRadius = 18,
                BorderColor = ColorPalette.White,
                BorderWidth = 1,
                FontSize = FontHelper.Medium,
                FontFamily = CustomFontFamily.DefaultButton,
                TextColor = ColorPalette.White
            };
            // The fill comes from Tracker.Color through EntityColorConverter, resolved against the
            // inherited binding context.
            background.SetBinding(BackgroundColorProperty, "Tracker.Color", converter: new EntityColorConverter());

            var image = new ColorableImage
            {
                HeightRequest = 24,
                WidthRequest = 24,
                TintColor = ColorPalette.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            // The icon is picked from SelectedVehicle by VehicleToLocationIconConverter.
            image.SetBinding(ColorableImage.ColorableImageSourceProperty, nameof(VehicleDrawerViewModel.SelectedVehicle), converter: new VehicleToLocationIconConverter(false));

            // Both children share the grid's single cell, and the icon is added second, so it
            // draws on top of the circle.
            imageGrid.Children.Add(background);
            imageGrid.Children.Add(image);

            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = FontHelper.Medium,
                FontAttributes = FontAttributes.Bold
            };
            nameLabel.SetBinding(Label.TextProperty, nameof(VehicleDrawerViewModel.DisplayName));

            var nameStack = new StackLayout
            {
                Padding = new Thickness(0)
            };
            nameStack.Children.Add(nameLabel);

            var nameAndIconStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0),
            };
            nameAndIconStack.Children.Add(imageGrid);
            nameAndIconStack.Children.Add(nameStack);

            var speedLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = FontHelper.Small
            };

            // This label shows the time elapsed since Tracker.LocationTimestamp, formatted by
            // TimeElapsedConverter with empty strings for both arguments.
            speedLabel.SetBinding(Label.TextProperty, nameof(VehicleDrawerViewModel.Tracker) + "." + nameof(GroupRideStatus.LocationTimestamp), converter: new TimeElapsedConverter(string.Empty, ""));

            var unitOfTimeLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = FontHelper.Small,
                FontAttributes = FontAttributes.Bold
            };

            // This bold label shows Tracker.Speed through SpeedConverter.
            unitOfTimeLabel.SetBinding(Label.TextProperty, nameof(VehicleDrawerViewModel.Tracker) + "." + nameof(GroupRideStatus.Speed), converter: new SpeedConverter());

            var speedAndTimeStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal
            };
            // The speed label is added first, so it sits to the left of the elapsed time.
            speedAndTimeStack.Children.Add(unitOfTimeLabel);
            speedAndTimeStack.Children.Add(speedLabel);

            var distanceTextLabel = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = FontHelper.Small
            };
            // DistanceToConverter works out the distance to Tracker.GeoCoordinate using the
            // injected location service; the fixed resource text follows it.
            distanceTextLabel.SetBinding(Label.TextProperty, nameof(VehicleDrawerViewModel.Tracker) + "." + nameof(GroupRideStatus.GeoCoordinate), converter: new DistanceToConverter(locationService));

            var distanceTextLabel2 = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = FontHelper.Small,
                Text = StringResources.CombinedGroupRideVehicleLocatorDistanceAway
            };

            var distanceStackHorizontal = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0)
            };
            distanceStackHorizontal.Children.Add(distanceTextLabel);
            distanceStackHorizontal.Children.Add(distanceTextLabel2);

            var bottomGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            // The grid has one auto-height row and two equal star columns. For example, 300 wide
            // gives 150 for speed and time on the left and 150 for the right-aligned distance.
            bottomGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            bottomGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            bottomGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            bottomGrid.Children.Add(speedAndTimeStack, 0, 0);
            bottomGrid.Children.Add(distanceStackHorizontal, 1, 0);

            var setFollowButton = new SideImageToggleButtonSecondary
            {
                FontSize = FontHelper.BodyText,
                BindingContext = viewModel,
                HeightRequest = 30
            };
            // The image and the toggle state both follow IsUserFollowingRider, so they change
            // together; a tap runs SetFollowRiderCommand.
            setFollowButton.SetBinding(Button.TextProperty, nameof(VehicleDrawerViewModel.ImageButtonText));
            setFollowButton.SetBinding(Button.ImageSourceProperty, nameof(VehicleDrawerViewModel.IsUserFollowingRider), converter: new GroupRideSelectedButtonImageConverter());
            setFollowButton.SetBinding(Button.CommandProperty, nameof(VehicleDrawerViewModel.SetFollowRiderCommand));
            setFollowButton.SetBinding(ToggleButtonPrimary.IsToggledProperty, nameof(VehicleDrawerViewModel.IsUserFollowingRider));

            // The columns split 4:3 after the 10 spacing. With 360 available, 350 remains, so the
            // contact buttons get 200 and the follow button gets 150.
            var buttonStack = new Grid
            {
                Margin = new Thickness(7, 9, 2, 0),
                ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) } },
                ColumnSpacing = 10
            };
            buttonStack.Children.Add(contactView, 0, 0);
            buttonStack.Children.Add(setFollowButton, 1, 0);

            // This replaces the constructor's placeholder. Padding is 10 on the left, top and
            // right and 0 at the bottom. The children stack as the name row, then the speed and
            // distance row, then the buttons.
            drawerViewStack = new StackLayout
            {
                Padding = new Thickness(10, 10, 10, 0)
            };
            drawerViewStack.Children.Add(nameAndIconStack);
            drawerViewStack.Children.Add(bottomGrid);
            drawerViewStack.Children.Add(buttonStack);
            return drawerViewStack;
        }

        private ContactView CreateContactViewButtons()
        {
            // The group-details button has a fixed icon and is bound to
            // OpenGroupRideDetailsCommand on the injected view model.
            var openGrdVehicleLocationDetailsButton = new SideImageButtonSecondary
            {
                FontSize = FontHelper.BodyText,
                ImageSource = "IconGroup.png",
                BindingContext = viewModel,
            };
            openGrdVehicleLocationDetailsButton.SetBinding(Button.CommandProperty, nameof(VehicleDrawerViewModel.OpenGroupRideDetailsCommand));

            // The view offers phone and message contact, and the group button is added as an extra
            // custom button.
            var contactGroup = new ContactView(false, new ContactType[] { ContactType.Phone, ContactType.Message }, true, true, true)
            {
                HeightRequest = 30,
            };
            contactGroup.AddCustomButton(openGrdVehicleLocationDetailsButton);
            // nameof yields only each final name, so the path is
            // ContactTracker.ExternalContactModel.Phone, resolved against the ContactView's
            // inherited binding context rather than viewModel.
            contactGroup.SetBinding(ContactView.PhoneProperty, $"{nameof(VehicleDrawerViewModel.ContactTracker)}.{nameof(VehicleDrawerViewModel.ContactTracker.ExternalContactModel)}.{nameof(VehicleDrawerViewModel.ContactTracker.ExternalContactModel.Phone)}");
            return contactGroup;
        }
    }
}
