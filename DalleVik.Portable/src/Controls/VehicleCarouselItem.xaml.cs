/*
 * Builds a carousel card in code as a one-row, one-column grid whose row height comes from the
 * device's larger screen dimension. Three children share cell (0,0). The first is an SVG hero
 * image bound to the three-quarters image URL. The second is a plain silhouette image, visible
 * when that image or its URL is null. The third is a right-aligned stack holding the
 * year/make/model and name labels. The device service is resolved first, because the height,
 * widths and offsets all depend on it, and CreateHeroImage must run before vehicleImage is added
 * to the grid.
 */
using System;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    /// <summary>
    /// Carousel card that stacks the hero image, a fallback silhouette and the model/name text in
    /// one grid cell. The bindings use property names from Vehicle, so the binding context is a
    /// vehicle.
    /// </summary>
    public class VehicleCarouselItem : Grid
    {
        /// <summary>
        /// Registers ShowDebugBG as a one-way bindable property defaulting to false. The change
        /// callback runs only when the value actually changes and recolours the hero image.
        /// </summary>
        static VehicleCarouselItem()
        {
            showDebugBGProperty = BindableProperty.Create("ShowDebugBG", typeof(bool), typeof(VehicleCarouselItem), false, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
            {
                var menu = (VehicleCarouselItem)bindable;
                // True gives a pink background, so the image bounds are visible; false restores
                // transparency.
                menu.vehicleImage.BackgroundColor = (bool)newValue ? Color.Pink : Color.Transparent;
            });
        }

        /// <summary>
        /// A reference to the device properties service
        /// </summary>
        private DeviceInformationServiceBase display;

        /// <summary>
        /// Constructor!
        /// </summary>
        public VehicleCarouselItem()
        {
            // grab resources
            this.display = AppIoC.Resolve<DeviceInformationServiceBase>();

            // this control will be called from the control list control.
            // to make sure we can seek it without touching the generic codebase, we need an ID
            AutomationId = "VehicleCarouselItem";

            // boundaries
            vehicleHeroImageHeight = System.Math.Min((int)System.Math.Floor(display.LargerDimension() * 0.35), 200) / (IsLandscapeAndPhone() ? 2 : 1);

            // grid setup
            Padding = 0;
            Margin = 0;
            ColumnSpacing = 0;
            RowSpacing = 0;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.Start;

            // The single row is a fixed height. For example, a larger dimension of 800 gives
            // floor(280) = 280, capped at 200; on a landscape phone it is then integer-divided by
            // 2 to give 100.
            RowDefinitions = new RowDefinitionCollection
            {
                // add logo to this section
                new RowDefinition() {Height = new GridLength(vehicleHeroImageHeight, GridUnitType.Absolute)}
            };

            // One star-sized column, so every child spans the full width of the card.
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                // add the main CTA button to this section
                new ColumnDefinition() {Width = new GridLength(1, GridUnitType.Star)}
            };

            // set up images
            CreateHeroImage();

            // All three children sit in the same cell, and later-added children draw above earlier
            // ones, so the labels end up over both images.
            Children.Add(vehicleImage, 0, 0);
            Children.Add(CreateHeroDefaultIcon(), 0, 0);
            Children.Add(CreateStackDetailsTop(), 0, 0);
        }

        /// <summary>
        /// Orientation and idiom are read at call time, but every caller runs during construction,
        /// so rotating later does not re-lay out an existing card.
        /// </summary>
        private bool IsLandscapeAndPhone()
        {
            return DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape && DeviceInfo.Idiom == DeviceIdiom.Phone;
        }

        /// <summary>
        /// Show debugging backgrounds?
        /// </summary>
        public static BindableProperty ShowDebugBGProperty
        {
            get { return showDebugBGProperty; }
        }
        public bool ShowDebugBG
        {
            get
            {
                return (bool)GetValue(ShowDebugBGProperty);
            }
            set
            {
                // Returns early when the value is unchanged, so no change notification is raised
                // for a repeated value.
                if (ShowDebugBG == value)
                {
                    return;
                }
                SetValue(ShowDebugBGProperty, value);
                OnPropertyChanged(nameof(ShowDebugBG));
            }
        }

        /// <summary>
        /// Computed once in the constructor and used only for the row height.
        /// </summary>
        private int vehicleHeroImageHeight;
        /// <summary>
        /// Must exist before ShowDebugBG can change, because the property callback dereferences it.
        /// </summary>
        private SvgCachedImage vehicleImage;

        private static BindableProperty showDebugBGProperty;

        /// <summary>
        /// Create the hero image
        /// </summary>
        private void CreateHeroImage()
        {
            // Width is 90% of the smaller dimension, shifted left by 20% of it and down by 15. For
            // example, a smaller dimension of 400 gives a width of 360 and a shift of -80.
            vehicleImage = new SvgCachedImage()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = IsLandscapeAndPhone() ? LayoutOptions.CenterAndExpand : LayoutOptions.StartAndExpand,
                WidthRequest = display.SmallerDimension() * .9,
                Aspect = Aspect.AspectFit,
                TranslationY = 15,
                TranslationX = -display.SmallerDimension() * .2,
                AutomationId = "imgVehicle"
            };
            vehicleImage.Margin = new Thickness(20, 0, 0, 0);

            // The vehicle silhouette is shown both while the SVG loads and if loading fails.
            vehicleImage.SetBinding(SvgCachedImage.LoadingPlaceholderProperty, nameof(Vehicle.PlaceholderSilhouette));
            vehicleImage.SetBinding(SvgCachedImage.ErrorPlaceholderProperty, nameof(Vehicle.PlaceholderSilhouette));
            // Binds through the nested path ThreeQuartersViewImage.Url and converts the URL string
            // into an image source.
            vehicleImage.SetBinding(SvgCachedImage.SourceProperty, $"{nameof(Vehicle.ThreeQuartersViewImage)}.{nameof(ImageWithMetaData.Url)}",
                converter: new StringToImageSourceConverter());
            vehicleImage.SetBinding(IsVisibleProperty, nameof(Vehicle.ThreeQuartersViewImage),
               converter: new ObjectHasValueConverter());
        }

        /// <summary>
        /// Show a default icon
        /// </summary>
        private Image CreateHeroDefaultIcon()
        {
            // Uses the same size, alignment and translation as the hero image so the silhouette
            // lands in the same spot, though without the hero image's 20-unit left margin.
            var carImage = new Image()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = IsLandscapeAndPhone() ? LayoutOptions.CenterAndExpand : LayoutOptions.StartAndExpand,
                WidthRequest = display.SmallerDimension() * .9,
                Aspect = Aspect.AspectFit,
                TranslationY = 15,
                TranslationX = -display.SmallerDimension() * .2,
            };
            carImage.SetBinding(Image.SourceProperty, nameof(Vehicle.PlaceholderSilhouette));
            // Visible only when there is no image object or its Url is null, which stands in for a
            // missing hero image.
            carImage.SetBinding(IsVisibleProperty, nameof(Vehicle.ThreeQuartersViewImage),
                converter: new SourceToTargetTypeConverter<ImageWithMetaData, bool>(image =>
                    image == null || image.Url == null
                ));
            return carImage;
        }

        /// <summary>
        /// Create the top part of the item control details
        /// </summary>
        private StackLayout CreateStackDetailsTop()
        {
            // Width is the full smaller dimension on a landscape phone and half of it otherwise;
            // for example, 400 gives 200 in portrait.
            var lblDetails1 = new Label
            {
                TextColor = ColorPalette.TextGray,
                FontSize = 16,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = IsLandscapeAndPhone() ? display.SmallerDimension() : display.SmallerDimension() * .5,
                LineBreakMode = LineBreakMode.WordWrap,
                AutomationId = "txtVehicleModel",
            };
            lblDetails1.SetBinding(Label.TextProperty, nameof(Vehicle.YearMakeModelCombined),
                converter: new StringToAppSkuTitleCaseConverter());

            // Copies the model label's width so both lines wrap at the same width and share a
            // right edge.
            var lblTitle = new ExtendedLabel(Extensions.PaintTypeEnum.Bold)
            {
                LineSpacing = Device.RuntimePlatform == Device.iOS ? -10 : -8,
                FontFamily = Device.RuntimePlatform == Device.iOS ? "Teko-semibold" : "Roboto-semibold",
                FontSize = 24,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End,
                LineBreakMode = LineBreakMode.WordWrap,
                WidthRequest = lblDetails1.WidthRequest,
                AutomationId = "txtVehicleName",
            };
            lblTitle.SetBinding(Label.TextProperty, nameof(Vehicle.Name));
            // Explicitly includes the name label in the accessibility tree.
            lblTitle.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            // On a landscape phone, the 100-unit left margin keeps the text clear of the centred
            // image.
            var stack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 0,
                Margin = IsLandscapeAndPhone() ? new Thickness(100, 15, 15, 0) : new Thickness(0, 15, 20, 0),
                Children =
                {
                    lblDetails1,
                    lblTitle
                }
            };

            return stack;
        }
    }
}
