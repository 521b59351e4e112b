/*
 * Builds the content of a top drawer for one tracked rider or vehicle: a coloured pin and name,
 * speed and time of the last position, distance from the user, and a row of contact and follow
 * buttons. The constructor stores the injected services and view model, creates the contact
 * buttons, sets two base drawer flags and then calls LayoutDrawerView. CreateSummary and
 * CreateInnerGrid override TopDrawerView hooks. Most bindings use paths relative to the drawer's
 * inherited binding context, while the follow and group-detail buttons bind directly to the view
 * model. viewModel.Result, read while the summary is built, decides whether those paths start at
 * Tracker or at TrackerMember.
 */
using DalleVik.Portable.Controls.Buttons;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;


namespace DalleVik.Portable.Pages
{
    public class TrackerDrawerView : TopDrawerView
    {
        /// <summary>
        /// Used both as the inner grid's row spacing and as the gap between the contact and follow
        /// button columns.
        /// </summary>
        const int PagePadding = 10;
        private ContactView contactView;
        private DeviceInformationServiceBase display;
        /// <summary>
        /// Starts as an empty stack and is replaced by the finished summary stack each time
        /// CreateSummary runs.
        /// </summary>
        private StackLayout drawerViewStack;
        private IFeatureService featureService;
        private IMessagingService messagingService;
        private TrackerDrawerViewModel viewModel;
        private ILocationService locationService;

        public TrackerDrawerView(DeviceInformationServiceBase display, IFeatureService featureService, IMessagingService messagingService, TrackerDrawerViewModel viewModel, ILocationService locationService) {
            this.display = display;
            this.featureService = featureService;
            this.messagingService = messagingService;
            this.viewModel = viewModel;
            this.locationService = locationService;
            drawerViewStack = new StackLayout();
           
            // Built here because CreateSummary places contactView in the button row, so it has to
            // exist before the summary is built.
            contactView = CreateContactViewButtons();

          
            ButtonsAndDetailsRowIsVisisble = false;
            IsCloseButtonVisible = true;


            // Build User Interface
            LayoutDrawerView();
        }

        /// <summary>
        /// Keeps the base grid but puts PagePadding (10) between its rows and zeroes its padding,
        /// so edge spacing comes from the summary stack's own padding.
        /// </summary>
        protected override Grid CreateInnerGrid() {
            var innerGrid = base.CreateInnerGrid();
            innerGrid.RowSpacing = PagePadding;
            innerGrid.Padding = new Thickness(0, 0, 0, 0);
            return innerGrid;
        }

        protected override View CreateSummary() {
            // A 36 by 36 button with CornerRadius 18, half its size, draws as a circle; its fill
            // comes from the entity's Color through EntityColorConverter.
            var pin = new Grid() { HeightRequest = 36, WidthRequest = 36, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
            var pinButton = new Button { HeightRequest = 36, WidthRequest = 36, CornerRadius = 18, BorderColor = ColorPalette.White, BorderWidth = 1, FontSize = FontHelper.Medium, FontFamily = CustomFontFamily.DefaultButton, TextColor = ColorPalette.White };
            // Result picks the binding paths for the whole summary: true binds under Tracker (name
            // from DisplayName), false under TrackerMember (name from Name). It is read only while
            // building, so a later change of Result leaves the existing bindings as they are.
            if (viewModel.Result)
                pinButton.SetBinding(Button.BackgroundColorProperty, new Binding("Tracker.Color", converter: new EntityColorConverter()));
            else
                pinButton.SetBinding(Button.BackgroundColorProperty, new Binding("TrackerMember.Color", converter: new EntityColorConverter()));
            pin.Children.Add(pinButton);

            var lblGroupName = new Label()
            {
                AutomationId = "lblGroupName",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = FontHelper.Medium ,
                FontAttributes = FontAttributes.Bold,
            };
            if (viewModel.Result)
                lblGroupName.SetBinding(Label.TextProperty, "DisplayName");
            else
                lblGroupName.SetBinding(Label.TextProperty, "Name");

            var nameAndDateTextStackLayout = new StackLayout { Padding = new Thickness(0) };
            nameAndDateTextStackLayout.Children.Add(lblGroupName);


            var infoIconAndDateTextStackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(0) };
            infoIconAndDateTextStackLayout.Children.Add(pin);
            infoIconAndDateTextStackLayout.Children.Add(nameAndDateTextStackLayout);


            var lblLastUpdate = new Label()
            {
                AutomationId = "lblLastUpdate",
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = FontHelper.Small
            };
            // The timestamp property differs by source, LocationTimestamp for Tracker and
            // LastPositionUpdate for TrackerMember, and both pass through TimeElapsedConverter.
            if (viewModel.Result)
                lblLastUpdate.SetBinding(Label.TextProperty, "Tracker.LocationTimestamp", converter: new TimeElapsedConverter());
            else
                lblLastUpdate.SetBinding(Label.TextProperty, "TrackerMember.LastPositionUpdate", converter: new TimeElapsedConverter());
            var lblSpeedUpdate = new Label()
            {
                AutomationId = "lblSpeedUpdate",
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = FontHelper.Small,
                FontAttributes = FontAttributes.Bold,
            };
            // Speed is hidden for vehicles. Visibility is set once from the current object; if
            // Tracker or TrackerMember is null, ?. yields null, which is not equal to Vehicle, so
            // the label stays visible.
            if (viewModel.Result)
            {
                lblSpeedUpdate.SetBinding(Label.TextProperty, "Tracker.Speed", converter: new SpeedConverter());
                lblSpeedUpdate.IsVisible = viewModel.Tracker?.DeviceType != DeviceType.Vehicle;
            }
            else
            {
                lblSpeedUpdate.SetBinding(Label.TextProperty, "TrackerMember.Speed", converter: new SpeedConverter());
                lblSpeedUpdate.IsVisible = viewModel.TrackerMember?.DeviceType != DeviceType.Vehicle;
            }

            var speedAndSpeedTimeStackLayout = new StackLayout { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Orientation = StackOrientation.Horizontal };
            speedAndSpeedTimeStackLayout.Children.Add(lblSpeedUpdate);
            speedAndSpeedTimeStackLayout.Children.Add(lblLastUpdate);

            var lblDistanceReading = new Label
            {
                AutomationId = "lblDistanceReading",
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = FontHelper.Small,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
            };
            // The converter is given the location service so the bound coordinate (GeoCoordinate
            // or Position) is converted relative to it; lblDistance adds the fixed text beside the
            // reading.
            if (viewModel.Result)
                lblDistanceReading.SetBinding(Label.TextProperty, "Tracker.GeoCoordinate", converter: new DistanceToConverter(this.locationService));
            else
                lblDistanceReading.SetBinding(Label.TextProperty, "TrackerMember.Position", converter: new DistanceToConverter(this.locationService));
            var lblDistance = new Label
            {
                AutomationId = "lblDistance",
                FontSize = FontHelper.Small,
                Text = StringResources.CombinedGroupRideVehicleLocatorDistanceAway,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.End
            };

            var distanceStackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, Padding= new Thickness(0) };
            distanceStackLayout.Children.Add(lblDistanceReading);
            distanceStackLayout.Children.Add(lblDistance);

            // Two equal star columns split the row in half: speed and time on the left, distance
            // right-aligned on the right.
            var innerGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.EndAndExpand };
            innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            innerGrid.Children.Add(speedAndSpeedTimeStackLayout, 0, 0);
            innerGrid.Children.Add(distanceStackLayout, 1, 0);

            // Unlike the labels, this button binds straight to viewModel: text, image and toggle
            // state follow its properties, and tapping runs SetFollowRiderCommand.
            var followButton = new SideImageToggleButtonSecondary { AutomationId = "btnFollow", FontSize = FontHelper.BodyText, BindingContext = viewModel, HeightRequest = 30 };
            followButton.SetBinding(Button.TextProperty, nameof(viewModel.ImageButtonText));
            followButton.SetBinding(Button.ImageSourceProperty, "IsUserFollowingRider", converter: new GroupRideSelectedButtonImageConverter());
            followButton.SetBinding(Button.CommandProperty, nameof(viewModel.SetFollowRiderCommand));
            followButton.SetBinding(ToggleButtonPrimary.IsToggledProperty, nameof(viewModel.IsUserFollowingRider));

            var additionalButtonsGrid = new Grid();
            // Star widths 4:3 split what is left after the 10-unit gap: for a 360-wide row, 350
            // remains, giving 200 to the contact buttons and 150 to the follow button.
            additionalButtonsGrid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
            };
            additionalButtonsGrid.ColumnSpacing = PagePadding;
            additionalButtonsGrid.Children.Add(contactView, 0, 0);
            additionalButtonsGrid.Children.Add(followButton, 1, 0);

            // Three rows from top to bottom: pin and name, speed and distance, then the buttons,
            // with a padding of 10 on every side.
            drawerViewStack = new StackLayout() { Padding = new Thickness(10), Children = { infoIconAndDateTextStackLayout, innerGrid, additionalButtonsGrid } };

            return drawerViewStack;

        }

        /// <summary>
        /// Adds a group-detail button, bound to OpenGroupRideDetailsCommand on viewModel, next to
        /// the phone and message buttons. The phone number binds through the inherited binding
        /// context at ContactTracker.ExternalContactModel.Phone rather than through viewModel, and
        /// the flags ask for errors when the number is unknown.
        /// </summary>
        ContactView CreateContactViewButtons()
        {
            var groupDetailButton = new SideImageButtonSecondary() { FontSize = FontHelper.BodyText, ImageSource = "IconGroup.png", BindingContext = viewModel };
            groupDetailButton.SetBinding(Button.CommandProperty, nameof(viewModel.OpenGroupRideDetailsCommand));
            var contactView = new ContactView(includeBorderline: false, contactTypesForButtons: new ContactType[] { ContactType.Phone, ContactType.Message }, hintButtonVisible: true, showUnknownNumberError: true, showUnknownMessageError: true) { HeightRequest = 30 };
            contactView.AddCustomButton(groupDetailButton);
            contactView.SetBinding(ContactView.PhoneProperty, "ContactTracker.ExternalContactModel.Phone");
            return contactView;
        }
    }
}
