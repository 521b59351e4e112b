/*
 * Builds a light-gray two-row card in code. The top cell overlays a connecting image, an activity
 * indicator and a connection-status image; the bottom cell shows the current vehicle's name in
 * upper case. ShowConnectingSpinner switches between two states: the connecting image and spinner
 * bind to it directly, while the status image binds to it through the reverse converter. The
 * status bindings read from the binding context itself, whereas the title reads through the
 * CurrentVehicle prefix.
 */
using DalleVik.Portable.Converters;
using DalleVik.Portable.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    public class VehicleCarouselItemYouth : Grid
    {
        private const int SyncStatusBarHeight = 44;
        private const string CurrentVehicle = "CurrentVehicle."; // Binding path prefix for the current vehicle

        public VehicleCarouselItemYouth()
        {
            // visuals
            BackgroundColor = ColorPalette.LightGray;

            // layout
            Padding = 0;
            Margin = new Thickness(0, 16, 0, 0);
            ColumnSpacing = 0;
            RowSpacing = 0;

            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;

            // Both rows are Auto, so the card's height follows the icon and title content.
            RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) } };

            // Each overlaid view has its BindingContext assigned directly, and each gets a
            // BindingContextChanged handler that copies the grid's context across whenever it
            // changes.
            var statusImage = new Image { HeightRequest = 48, BindingContext = BindingContext };
            // True maps to the connection icon and false to the disconnection icon.
            statusImage.SetBinding(Image.SourceProperty, "IsReadyToSync", converter: new SourceToTargetTypeConverter<bool, ImageSource>(isReadyToSync =>
            {
                if (isReadyToSync)
                {
                    return ImageSource.FromFile("IconVehicleConnection.png");
                }

                return ImageSource.FromFile("IconVehicleDisconnection.png");
            }));
            statusImage.SetBinding(IsVisibleProperty, "ShowConnectingSpinner", converter: new ReverseBooleanConverter());

            BindingContextChanged += (s, e) =>
            {
                statusImage.BindingContext = BindingContext;
            };

            var connectingStatusImage = new Image { HeightRequest = 48, BindingContext = BindingContext, Source = "IconVehicleConnecting.png" };
            connectingStatusImage.SetBinding(IsVisibleProperty, "ShowConnectingSpinner");
            BindingContextChanged += (s, e) =>
            {
                connectingStatusImage.BindingContext = BindingContext;
            };

            // IsRunning is always true, so only its visibility binding decides whether it shows.
            // The scale and bottom margin differ between iOS and other platforms.
            var connectingSpinner = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center, Scale = Device.RuntimePlatform == Device.iOS ? 1.8 : 1.4, Color = ColorPalette.White, IsRunning = true, BindingContext = BindingContext, Margin = new Thickness(0, 0, 30, Device.RuntimePlatform == Device.iOS ? 7 : 1) };
            BindingContextChanged += (s, e) =>
            {
                connectingSpinner.BindingContext = BindingContext;
            };
            connectingSpinner.SetBinding(IsVisibleProperty, "ShowConnectingSpinner");

            // carousel name label
            var carouselTitle = new Label { TextColor = ColorPalette.Black, FontAttributes = FontAttributes.Bold, FontSize = FontHelper.Large, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End, Margin = new Thickness(15, 10, 15, 20), LineBreakMode = LineBreakMode.TailTruncation };
            // The path resolves to CurrentVehicle.Name and is upper-cased for display; tail
            // truncation keeps long names to one line.
            carouselTitle.SetBinding(Label.TextProperty, CurrentVehicle + nameof(Models.Vehicle.Name), converter: new StringToUpperCaseConverter());

            // All three status views share row 0 and their visibility bindings pick which one
            // shows, while the title alone fills row 1.
            Children.Add(connectingStatusImage, 0, 0);
            Children.Add(connectingSpinner, 0, 0);
            Children.Add(statusImage, 0, 0);
            Children.Add(carouselTitle, 0, 1);
        }
    }
}
