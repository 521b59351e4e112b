/*
 * Provides static factories that build the pieces shared by location-model list cells: a checkbox
 * and its border line, a clipped snapshot image, name and date label stacks, a small circular icon
 * badge, and a drop-shadow effect with its border container. Each call returns a new, unparented
 * view, so callers can add results to one cell each. The labels bind to paths under "TModelBase"
 * on whatever BindingContext the cell later receives, so they stay empty until that context is
 * set.
 */
using FFImageLoading.Forms;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Effects;
using DalleVik.Portable.Models;
using System.Threading;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class ModelWithLocationViewCellsSharedUI
    {
        public static Checkbox CreateCheckBox()
        {
            return new Checkbox(isAlwaysChecked: false, backgroundColor: ColorPalette.CheckBoxSkuColor, checkmarkColor: Color.White, borderColor: Color.Gray)
            {
                AutomationId = "checkbox",
                HeightRequest = 25,
                WidthRequest = 25,
                Margin = new Thickness(7.5),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
        }

        public static View CreateCheckBoxBorderLine()
        {
            return new BorderLine(false)
            {
                AutomationId = "checkboxBorderLine",
                HorizontalOptions = LayoutOptions.Start
            };
        }

        public static CachedImage CreateSnapshotImage()
        {
            // The image is decoded at the 117x117 view size instead of full resolution. A failed
            // load is retried twice, 500 ms apart, and the map placeholder is shown both while
            // loading and after an error.
            return new CachedImage
            {
                AutomationId = "imgSnapshot",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill,
                WidthRequest = 117,
                HeightRequest = 117,
                DownsampleWidth = 117,
                DownsampleHeight = 117,
                DownsampleToViewSize = true,
                RetryCount = 2,
                RetryDelay = 500,
                ErrorPlaceholder = "IconPlaceholderMap.png",
                LoadingPlaceholder = "IconPlaceholderMap.png",
                BackgroundColor = ColorPalette.Gray
            };
        }

        public static View CreateClippingBoxForSnapshotImage(CachedImage image)
        {
            // The box matches the 117x117 image. Clipping keeps AspectFill's overflow from drawing
            // outside the square.
            var layout = new StackLayout()
            {
                WidthRequest = 117,
                HeightRequest = 117,
                IsClippedToBounds = true
            };
            layout.Children.Add(image);
            return layout;
        }

        public static View CreateNameAndDateStack<T>() where T : ModelBase
        {
            var layout = new StackLayout
            {
                AutomationId = "nameAndDateStack",
                Margin = new Thickness(15,10,0,0),
                Spacing = 2
            };
            // The order sets the vertical order in the stack: name, then date, then the hidden
            // automation label.
            layout.Children.Add(CreateNameLabel<T>());
            layout.Children.Add(CreateDateOrDeviceLabel<T>());
            layout.Children.Add(CreateAutomationLabel<T>());
            return layout;
        }

        public static View CreateUpdatedNameAndDateStack<T>() where T : ModelBase
        {
            var layout = new StackLayout
            {
                AutomationId = "nameAndDateStack",
                Margin = new Thickness(15, 15, 0, 0),
                Spacing = 2
            };
            layout.Children.Add(CreateUpdatedNameLabel<T>());
            layout.Children.Add(CreateUpdatedDateLabel<T>());
            return layout;
        }

        private static View CreateNameLabel<T>() where T : ModelBase
        {
            var nameLbl = new ExtendedLabel(2)
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                FontAttributes = Xamarin.Forms.FontAttributes.Bold
            };
            nameLbl.SetBinding(Label.TextProperty, "TModelBase.Name");
            // The AutomationId is built from the model's Guid through AutomationIdGuidConverter
            // with "lblRideName" as its parameter, so each row's name label can be told apart.
            nameLbl.SetBinding(Element.AutomationIdProperty, new Binding("TModelBase.Guid", converter: new AutomationIdGuidConverter(), converterParameter: "lblRideName"));

            return nameLbl;
        }

        private static View CreateAutomationLabel<T>() where T : ModelBase
        {
            // A font size of 1 and an opacity of 0.1 make this label nearly invisible. Its text
            // still carries the same converted Guid that the name label uses as its AutomationId.
            var nameLbl = new ExtendedLabel(2)
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                FontAttributes = Xamarin.Forms.FontAttributes.Bold,
                FontSize = 1,
                Opacity = 0.1,
                AutomationId = "lblAutomationId"
            };
            nameLbl.SetBinding(Label.TextProperty, new Binding("TModelBase.Guid", converter: new AutomationIdGuidConverter(), converterParameter: "lblRideName"));
            return nameLbl;
        }

        private static View CreateUpdatedNameLabel<T>() where T : ModelBase
        {
            var nameLbl = new ExtendedLabel(2)
            {
                FontSize = FontHelper.BodyText,
                TextColor = ColorPalette.Black,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            nameLbl.SetBinding(Label.TextProperty, "TModelBase.Name");
            nameLbl.SetBinding(Element.AutomationIdProperty, new Binding("TModelBase.Guid", converter: new AutomationIdGuidConverter(), converterParameter: "lblRideName"));
            return nameLbl;
        }

        private static View CreateDateOrDeviceLabel<T>() where T : ModelBase
        {
            var dateLbl = new Label()
            {
                FontSize = FontHelper.Small,
                TextColor = ColorPalette.TextGray,
                AutomationId = "lblRideDate"
            };
            // The culture's short date pattern is shortened to a two-digit year. For example,
            // "M/d/yyyy" becomes "M/d/yy", and a pattern without "yyyy" is left unchanged. The
            // culture is read once, when the label is created.
            var shortDatePattern = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern.Replace("yyyy", "yy");
            dateLbl.SetBinding(Label.TextProperty, "TModelBase.CreationDate", converter: new DateTimeStringConverter(shortDatePattern, ""));
            // Visibility follows the model's Name through
            // NonDefaultRideRecordingNameToBoolConverter, not the date itself.
            dateLbl.SetBinding(VisualElement.IsVisibleProperty, "TModelBase.Name", converter:new NonDefaultRideRecordingNameToBoolConverter());
            return dateLbl;
        }

        private static View CreateUpdatedDateLabel<T>() where T : ModelBase
        {
            var dateLbl = new Label()
            {
                FontSize = FontHelper.LabelText,
                TextColor = ColorPalette.TextGray,
                AutomationId = "lblRideDate"
            };
            var shortDatePattern = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern.Replace("yyyy", "yy");
            dateLbl.SetBinding(Label.TextProperty, "TModelBase.CreationDate", converter: new DateTimeStringConverter(shortDatePattern, ""));
            return dateLbl;
        }

        public static View CreateCircleIcon(string icon, Color backgroundColor, Color iconColor, int imageWidth, int imageHeight, int borderRadius)
        {
            // A 22x22 button with a CornerRadius of 11, which is half its size, draws as a circle.
            // The borderRadius argument sets BorderWidth.
            var btnCircle = new Button
            {
                AutomationId = "btnCircle",
                WidthRequest = 22,
                HeightRequest = 22,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = backgroundColor,
                CornerRadius = 11,
                BorderWidth = borderRadius,
                BorderColor = Color.White,
            };

            var iconImage = new ColorableImage
            {
                WidthRequest = imageWidth,
                HeightRequest = imageHeight,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                ColorableImageSource = new ColorableImageSource(icon),
                TintColor = iconColor
            };

            // Both children occupy the same grid cell, so the icon sits centered on the circle.
            // The container is pinned to the top-right and moved 11 right and 13 down, so it
            // overhangs that corner.
            var btnContainer = new Grid()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                TranslationX = 11,
                TranslationY = 13,
                Children = { btnCircle, iconImage }
            };

            // The badge is excluded from the accessibility tree, so screen readers skip it.
            btnContainer.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);

            return btnContainer;
        }

        public static Effect CreateLayoutDropShadowEffect()
        {
            return new LayoutDropShadowEffect()
            {
                ShadowOpacity = 0.25f,
                ShadowRadius = 1.6f,
                ShadowOffsetY = 2,
                Elevation = 5
            };
        }

        public static Grid CreateContainerBorderForDropShadow()
        {
            // The 0.5 padding lets the BorderColor background show as a thin edge around the
            // single child placed inside.
            return new Grid()
            {
                Padding = 0.5,
                Margin = 0,
                BackgroundColor = ColorPalette.BorderColor,
                HorizontalOptions = LayoutOptions.Center,
            };
        }
    }
}
