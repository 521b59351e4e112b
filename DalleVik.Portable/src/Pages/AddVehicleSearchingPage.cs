/*
 * Builds the screen shown while the app looks for vehicles over Bluetooth, and wires every dynamic
 * part to the page model through string binding paths resolved against the page's binding context.
 * The page model decides what is visible by flipping ShowSearchingMessage, ShowBluetoothButton and
 * ShowList, and it supplies the commands and VehicleList. The page pushes back only one fact,
 * IsPageVisible, which tracks whether the screen is currently on display.
 */
using System.Linq;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class AddVehicleSearchingPage : PageBase
    {
        private readonly AddVehicleSearchingPageModel pageModel;

        public AddVehicleSearchingPage(AddVehicleSearchingPageModel pageModel)
        {
            this.pageModel = pageModel;

            // Hides the platform back button so the toolbar item below, bound to BackCommand, is
            // the only back control.
            NavigationPage.SetHasBackButton(this, false);

            var backToolbarItem = new BackToolbarItem(false)
            {
                AutomationId = "btnBack"
            };
            backToolbarItem.SetBinding(MenuItem.CommandProperty, "BackCommand");
            ToolbarItems.Add(backToolbarItem);

            Title = StringResources.AddVehicleSearchingPageTitle.SkuCasing();
            BackgroundColor = ColorPalette.LightGray;

            // An empty back-button title applies to pages pushed on top of this one, so their back
            // arrow shows no text.
            NavigationPage.SetBackButtonTitle(this, string.Empty);

            Content = CreateLayout();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Sets the model's flag while the page is on screen; OnDisappearing clears it, so the
            // two calls must stay paired.
            pageModel.IsPageVisible = true;

            App.Localytics.TagScreen("Add Vehicle Searching Page");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            pageModel.IsPageVisible = false;
        }

        private StackLayout CreateLayout()
        {
            var descriptionLabel = GetDescriptionLabel();
            var searchingMessage = GetSearchingMessage();
            var bluetoothButton = GetBluetoothButton();
            var listView = GetListView();

            var topBorder = new BorderLine();
            topBorder.SetBinding(VisualElement.IsVisibleProperty, "ShowList");

            // Drawn one unit higher than its slot in the stack, so it sits closer to the list's
            // last row.
            var bottomBorder = new BorderLine
            {
                TranslationY = -1
            };
            bottomBorder.SetBinding(VisualElement.IsVisibleProperty, "ShowList");

            // Spacing 0 keeps the borders flush against the list; the order of children is the
            // top-to-bottom order on screen.
            return new StackLayout()
            {
                VerticalOptions = LayoutOptions.Start,
                Spacing = 0,
                Padding = 30,
                Children =
                {
                    descriptionLabel,
                    searchingMessage,
                    bluetoothButton,
                    topBorder,
                    listView,
                    bottomBorder
                }
            };
        }

        private Label GetDescriptionLabel()
        {
            // Joins the two description strings with a blank line between them.
            var text = StringResources.AddVehicleSearchingPageDescription1 + "\n\n" + StringResources.AddVehicleSearchingPageDescription2;

            return new Label
            {
                Text = text,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 10, 10, 40),
                AutomationId = "lblInstructions"
            };
        }

        private StackLayout GetSearchingMessage()
        {
            var stackLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 10
            };

            stackLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowSearchingMessage");

            var image = new Image
            {
                Source = "bluetoothSearch.png"
            };

            stackLayout.Children.Add(image);

            var searchingTextLabel = new Label
            {
                Text = StringResources.VehicleScanListPageSearchingText,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Bold
            };

            stackLayout.Children.Add(searchingTextLabel);
            return stackLayout;
        }

        private Button GetBluetoothButton()
        {
            var button = new ButtonSecondary
            {
                WidthRequest = 300,
                HorizontalOptions = LayoutOptions.Center
            };

            // Only Android binds the text and enabled state to IsEnablingBluetooth. For example,
            // true shows the "enabling" text and disables the button, so it can't be tapped twice.
            // Other platforms get fixed text and never disable the button here.
            if (Device.RuntimePlatform == Device.Android)
            {
                button.SetBinding(Button.TextProperty, "IsEnablingBluetooth", converter: new SourceToTargetTypeConverter<bool, string>(isEnabling => isEnabling
                    ? StringResources.AddVehicleEnablingBluetoothButton
                    : StringResources.AddVehicleEnableBluetoothButton));
                
                button.SetBinding(VisualElement.IsEnabledProperty, "IsEnablingBluetooth", converter: new ReverseBooleanConverter());
            }
            else
            {
                button.Text = StringResources.AddVehicleEnableBluetoothButton;
            }

            button.SetBinding(VisualElement.IsVisibleProperty, "ShowBluetoothButton");
            button.SetBinding(Button.CommandProperty, "EnableBluetoothCommand");

            return button;
        }

        private ListView GetListView()
        {
            var cellTemplate = new DataTemplate(() =>
            {
                var view = new ListRowView(false);
                // Moves the row title up one unit, matching the bottom border's offset.
                view.TitleLabel.TranslationY = -1;
                view.SetBinding(ListRowView.TextProperty, "AdvertisedBleDeviceName");
                // The details line renders as the VIN label, a colon, the Vin value and a trailing
                // space.
                view.SetBinding(ListRowView.DetailsTextProperty, "Vin", stringFormat: StringResources.AddVehicleEnterVinPageVin + ": {0} ");

                return new ViewCell
                {
                    View = view
                };
            });

            var listView = new CustomListView
            {
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = ColorPalette.White,
                ItemTemplate = cellTemplate,
                RowHeight = 48
            };

            listView.SetBinding(CustomListView.ItemClickCommandProperty, "SelectVehicleCommand");
            listView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "VehicleList");
            listView.SetBinding(VisualElement.IsVisibleProperty, "ShowList");
          
            // Sizes the list to fit every row with no scrolling: the item count times 48, which
            // must match RowHeight. For example, 3 vehicles give 144, and a null list gives 0.
            // Count() enumerates the sequence on each update of VehicleList.
            listView.SetBinding(VisualElement.HeightRequestProperty, "VehicleList", converter: new SourceToTargetTypeConverter<System.Collections.Generic.IEnumerable<Vehicle>, double>(v => v == null ? default(double) : v.Count() * 48));

            return listView;
        }
    }
}
