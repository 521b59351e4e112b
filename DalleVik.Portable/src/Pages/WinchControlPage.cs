/*
 * Builds a winch control screen whose image and two hold-to-operate buttons change between winch
 * and plow artwork according to the bound IsPlowMode value. Every dynamic value comes from
 * string-path bindings against the page's BindingContext, so the controls hold no state of their
 * own. The constructor picks a portrait or landscape grid from the device service, and
 * OnSizeAllocated rebuilds the whole Content with fresh controls when that orientation flips. The
 * isPortrait field remembers which layout is on screen, so repeated size allocations in the same
 * orientation keep the existing controls. The in and out buttons show while IsBluetoothConnected
 * is true, and a Bluetooth searching message occupies the same grid cells, with its visibility
 * bound through ReverseBooleanConverter.
 */
using Xamarin.Forms;
using DalleVik.Portable.Services;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Controls;
using Polaris.ConnectedVehicle.Contracts;

namespace DalleVik.Portable.Pages
{
    public class WinchControlPage : PageBase
    {
        /// <summary>
        /// Supplies IsDevicePortrait, which is read at construction and again on each size
        /// allocation to choose the layout.
        /// </summary>
        DeviceInformationServiceBase deviceService;
        /// <summary>
        /// Orientation of the layout currently in Content, compared against the device service to
        /// detect a flip.
        /// </summary>
        bool isPortrait;
        public WinchControlPage(DeviceInformationServiceBase deviceService)
        {
            this.deviceService = deviceService;
            // Leaves a 10-unit gap above the content, with none at the sides or bottom.
            Padding = new Thickness(0,10,0,0);
            BackgroundColor = ColorPalette.LightBackground;

            // The title follows IsPlowMode, so the page switches between the plow and standard
            // title strings without being rebuilt.
            this.SetBinding(TitleProperty, "IsPlowMode", 
                converter: new SourceToTargetTypeConverter<bool, string>(plowMode => plowMode ? StringResources.WinchControlPageModelPlowTitle : StringResources.WinchControlPageModelTitle));

            // The toolbar item is given whether the platform is iOS, and its command comes from
            // the binding context's BackCommand.
            var backButton = new BackToolbarItem(Device.RuntimePlatform == Device.iOS);
            backButton.SetBinding(MenuItem.CommandProperty, "BackCommand");
            ToolbarItems.Add(backButton);

            // Stores the starting orientation so OnSizeAllocated rebuilds only after a real
            // change, not on the first allocation.
            isPortrait = deviceService.IsDevicePortrait;
            Content = isPortrait ? GetPortraitLayout() : GetLandscapeLayout();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // The base call runs first so normal layout handling still happens before any rebuild.
            base.OnSizeAllocated(width, height);
            //size changed
            if(isPortrait != deviceService.IsDevicePortrait)
            {
                // Updating the field before rebuilding means later allocations in the new
                // orientation skip the rebuild.
                isPortrait = deviceService.IsDevicePortrait;
                Content = isPortrait ? GetPortraitLayout() : GetLandscapeLayout();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Records a screen view under a fixed name each time the page appears, so returning to
            // the page records it again.
            App.Localytics.TagScreen("Winch Control Page");
        }

        private Grid GetPortraitLayout()
        {
            // Star rows 2,8,2,10,2,10,3 sum to 37, so the image row gets 8/37 of the height and
            // each button row 10/37; the columns 1,7,1 give the middle column 7/9 of the width.
            var rootLayout = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = 
                {
                    new RowDefinition{Height = new GridLength (2, GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength (8, GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength (2, GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength (10, GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength (2, GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength (10, GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength (3, GridUnitType.Star)},
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = GridLength.Star},
                    new ColumnDefinition{Width = new GridLength (7, GridUnitType.Star)},
                    new ColumnDefinition{Width = GridLength.Star},
                }
            };

            var image = GetImage();
            Grid.SetRow(image, 1);
            Grid.SetColumn(image, 1);
            rootLayout.Children.Add(image);

            var winchInButton = GetWinchInButton();
            Grid.SetRow(winchInButton, 3);
            Grid.SetColumn(winchInButton, 1);
            rootLayout.Children.Add(winchInButton);

            var winchOutButton = GetWinchOutButton();
            Grid.SetRow(winchOutButton, 5);
            Grid.SetColumn(winchOutButton, 1);
            rootLayout.Children.Add(winchOutButton);

            // Spanning rows 2 through 5 puts the message over the same cells as both buttons and
            // the gap between them.
            var bluetoothMessage = GetBluetoothMessage();
            Grid.SetRowSpan(bluetoothMessage, 4);
            Grid.SetRow(bluetoothMessage, 2);
            Grid.SetColumn(bluetoothMessage, 1);
            rootLayout.Children.Add(bluetoothMessage);

            return rootLayout;
        }

        private Grid GetLandscapeLayout()
        {
            // Star columns 5,8,2,22,5 sum to 42, so the image column gets 8/42 of the width and
            // the button column 22/42; rows 1,4,1,4,1 sum to 11, giving each button 4/11 of the
            // height.
            var rootLayout = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = new GridLength (5, GridUnitType.Star)},
                    new ColumnDefinition{Width = new GridLength (8, GridUnitType.Star)},
                    new ColumnDefinition{Width = new GridLength (2, GridUnitType.Star)},
                    new ColumnDefinition{Width = new GridLength (22, GridUnitType.Star)},
                    new ColumnDefinition{Width = new GridLength (5, GridUnitType.Star)},
                },
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Star},
                    new RowDefinition{Height = new GridLength (4, GridUnitType.Star)},
                    new RowDefinition{Height = GridLength.Star},
                    new RowDefinition{Height = new GridLength (4, GridUnitType.Star)},
                    new RowDefinition{Height = GridLength.Star},
                }
            };

            var image = GetImage();
            // A span of 3 starting at row 1 lets the image cover both button rows and the spacer
            // row between them.
            Grid.SetRowSpan(image, 3);
            Grid.SetRow(image, 1);
            Grid.SetColumn(image, 1);
            rootLayout.Children.Add(image);

            var winchInButton = GetWinchInButton();
            Grid.SetRow(winchInButton, 1);
            Grid.SetColumn(winchInButton, 3);
            rootLayout.Children.Add(winchInButton);

            var winchOutButton = GetWinchOutButton();
            Grid.SetRow(winchOutButton, 3);
            Grid.SetColumn(winchOutButton, 3);
            rootLayout.Children.Add(winchOutButton);

            // Rows 1 through 3 in column 3 are the cells used by both buttons, so the message
            // takes their place in this layout as well.
            var bluetoothMessage = GetBluetoothMessage();
            Grid.SetRowSpan(bluetoothMessage, 3);
            Grid.SetRow(bluetoothMessage, 1);
            Grid.SetColumn(bluetoothMessage, 3);
            rootLayout.Children.Add(bluetoothMessage);

            return rootLayout;
        }

        private Image GetImage()
        {
            var image = new Image
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            // Both bindings convert IsPlowMode, so switching modes swaps the picture between
            // plow.png and winch.png without rebuilding the layout.
            image.SetBinding(Image.SourceProperty, "IsPlowMode", converter:
                new SourceToTargetTypeConverter<bool, ImageSource>(plowMode => plowMode ? "plow.png" : "winch.png"));
            // In plow mode the two-value Thickness gives a margin of 10 above and below the image
            // and none at the sides.
            image.SetBinding(View.MarginProperty, "IsPlowMode", converter:
                new SourceToTargetTypeConverter<bool, Thickness>(plowMode => plowMode ? new Thickness(0, 10) : new Thickness(0)));
            return image;
        }

        /// <summary>
        /// Builds a plain button labelled HANG whose command is the binding context's
        /// FreezeUIButtonCommand.
        /// </summary>
        private Button GetHangUiButton()
        {
            var button = new Button
            {
                Text = "HANG",
            };
            button.SetBinding(Button.CommandProperty, "FreezeUIButtonCommand");
            return button;
        }

        /// <summary>
        /// Builds the IN hold button, bound to the In* press state and to separate commands for
        /// press and release.
        /// </summary>
        private HoldButton GetWinchInButton()
        {
            var button = new HoldButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = ColorPalette.PrimaryAppColor
            };
            // In plow mode the text is null, leaving plowUp.png as the only content; otherwise the
            // button shows IN with winchIn.png.
            button.SetBinding(HoldButton.TextProperty, "IsPlowMode", converter:
                new SourceToTargetTypeConverter<bool, string>(plowMode => plowMode ? null : "IN"));
            button.SetBinding(HoldButton.ImageProperty, "IsPlowMode", converter:
                new SourceToTargetTypeConverter<bool, ImageSource>(plowMode => plowMode ? "plowUp.png" : "winchIn.png"));
            // Visibility follows IsBluetoothConnected directly, the opposite input of the
            // Bluetooth message's reversed binding.
            button.SetBinding(IsVisibleProperty, "IsBluetoothConnected");
            button.SetBinding(HoldButton.PressedProperty, "InButtonPressed");
            button.SetBinding(HoldButton.PressedCommandProperty, "InButtonPressedCommand");
            button.SetBinding(HoldButton.ReleasedCommandProperty, "InButtonReleasedCommand");
            return button;
        }

        /// <summary>
        /// Mirrors GetWinchInButton, with OUT text, plowDown.png or winchOut.png artwork, and Out*
        /// bindings.
        /// </summary>
        private HoldButton GetWinchOutButton()
        {
            var button = new HoldButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = ColorPalette.PrimaryAppColor
            };
            button.SetBinding(HoldButton.TextProperty, "IsPlowMode", converter:
                new SourceToTargetTypeConverter<bool, string>(plowMode => plowMode ? null : "OUT"));
            button.SetBinding(HoldButton.ImageProperty, "IsPlowMode", converter:
                new SourceToTargetTypeConverter<bool, ImageSource>(plowMode => plowMode ? "plowDown.png" : "winchOut.png"));
            button.SetBinding(IsVisibleProperty, "IsBluetoothConnected");
            button.SetBinding(HoldButton.PressedProperty, "OutButtonPressed");
            button.SetBinding(HoldButton.PressedCommandProperty, "OutButtonPressedCommand");
            button.SetBinding(HoldButton.ReleasedCommandProperty, "OutButtonReleasedCommand");
            return button;
        }

        /// <summary>
        /// Builds the message shown in the buttons' place, with explanatory text above a searching
        /// icon and a bold label.
        /// </summary>
        private StackLayout GetBluetoothMessage()
        {
            var bluetoothMessage = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 30,
                Children =
                {
                    new Label
                    {
                        // The label text is read once from StringResources when the layout is
                        // built, not bound.
                        Text = StringResources.WinchControlPageBluetoothMessage,
                        HorizontalTextAlignment = TextAlignment.Center,
                    },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.Center,
                        Spacing = 10,
                        Children =
                        {
                            new Image{Source = "bluetoothSearch.png"},
                            new Label
                            {
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                Text = StringResources.WinchControlPageBluetoothSearching,
                                FontAttributes = FontAttributes.Bold
                            }
                        }
                    }
                }
            };
            // IsBluetoothConnected passes through ReverseBooleanConverter before it sets
            // visibility, unlike the direct binding on the buttons.
            bluetoothMessage.SetBinding(IsVisibleProperty, "IsBluetoothConnected", converter: new ReverseBooleanConverter());
            return bluetoothMessage;
        }
    }
}
