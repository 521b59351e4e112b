/*
 * Builds a photo picker page whose controls bind by name to properties and commands on its binding
 * context: ImageCollection, SelectedImages, FinishedLoadingImages, SeeAllCommand, CancelCommand,
 * DoneCommand and DoneText. FinishedLoadingImages controls what is visible. While it is false only
 * the loading message shows, and once it turns true the gallery and the "see all" button replace
 * it. The whole layout is built in the constructor, with a directions label, the gallery grid, a
 * divider line and a done button stacked top to bottom.
 */
using FFImageLoading.Forms;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Page = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace DalleVik.Portable.Pages
{
    public class MultiImageSelectPage : PageBase
    {
        public MultiImageSelectPage(DeviceInformationServiceBase deviceInfoService)
        {
            // Keeps iOS content inside the safe area so it isn't covered by the status bar or
            // screen notch.
            Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            CancelToolbarItem cancelItem = new CancelToolbarItem();
            cancelItem.SetBinding(MenuItem.CommandProperty, "CancelCommand");
            ToolbarItems.Add(cancelItem);

            Title = StringResources.AddPhotos;
            BackgroundColor = ColorPalette.LightGray;

            var imageGallery = new ImageGalleryFlexLayout();
            imageGallery.SetBinding(ImageGalleryFlexLayout.ImageGroupProperty, "ImageCollection");
            // TwoWay lets selections made in the gallery flow back to SelectedImages, as well as
            // showing the selections held by the model.
            imageGallery.SetBinding(ImageGalleryFlexLayout.SelectedImagesProperty, "SelectedImages", BindingMode.TwoWay);

            var directionsLabel = new Label
            {
                Margin = 10,
                Text = StringResources.MultiImageSelectDirections
            };

            var scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = imageGallery
            };
            scrollView.SetBinding(ScrollView.IsVisibleProperty, "FinishedLoadingImages");

            var messageLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Text = StringResources.MultiImageSelectLoadingText,
                BackgroundColor = ColorPalette.LightGray
            };
            // The ReverseBooleanConverter inverts the flag, so the loading label is visible
            // exactly while the scroll view is hidden; both sit in grid row 0, so only one of them
            // shows at a time.
            messageLabel.SetBinding(ScrollView.IsVisibleProperty, "FinishedLoadingImages", converter: new ReverseBooleanConverter());

            var seeAllButton = new ButtonSecondary
            {
                Margin = 10,
                Text = StringResources.SeeAllPhotos,
                HorizontalOptions = LayoutOptions.Center
            };
            seeAllButton.SetBinding(Button.CommandProperty, "SeeAllCommand");
            seeAllButton.SetBinding(ScrollView.IsVisibleProperty, "FinishedLoadingImages");

            // The gallery row keeps the default star height and takes all the space left once the
            // see-all row is sized to its button.
            var galleryGrid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition(),
                    new RowDefinition { Height = GridLength.Auto }
                },
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    scrollView,
                    messageLabel,
                    {seeAllButton, 0, 1}
                }
            };

            // The width is ScaledWidth in portrait and ScaledHeight otherwise, read once here, so
            // it won't follow a rotation made after the page is built.
            var buttonWidth = deviceInfoService.IsDevicePortrait
                ? deviceInfoService.ScaledWidth()
                : deviceInfoService.ScaledHeight();
            var doneButton = new ButtonPrimary
            {
                AutomationId = "btnDone",
                WidthRequest = buttonWidth,
                HorizontalOptions = LayoutOptions.Center,
                Margin = 10
            };
            doneButton.SetBinding(Button.CommandProperty, "DoneCommand");
            doneButton.SetBinding(Button.TextProperty, "DoneText");

            var contentStack = new StackLayout
            {
                AutomationId = "stkContent",
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    directionsLabel,
                    galleryGrid,
                    new BorderLine(),
                    doneButton
                }
            };

            Content = contentStack;
        }
    }
}
