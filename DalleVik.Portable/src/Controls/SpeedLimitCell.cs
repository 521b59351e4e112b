/*
 * Builds a list row that shows a speed beside a checkmark, both bound to the row's binding
 * context: the label shows Speed.MilesPerHour passed through GeofenceSpeedConverter, and the
 * checkmark is shown only while IsSelected is true.
 */
using DalleVik.Portable.Extensions;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class SpeedLimitCell : ViewCell
    {
        public SpeedLimitCell()
        {
            // On iOS the label is moved down by 2 units; on other platforms it gets no offset.
            var speedLabel = new Label
            {
                TranslationY = Device.RuntimePlatform == Device.iOS ? 2 : 0,
                FontSize = FontHelper.Medium,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            speedLabel.SetBinding(Label.TextProperty, "Speed.MilesPerHour", converter: new GeofenceSpeedConverter());

            var checkmarkImage = new ColorableImage
            {
                ColorableImageSource = new Models.ColorableImageSource("IconCheckmark.png"),
                TintColor = ColorPalette.SemiTransparentBlack50,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 24
            };
            checkmarkImage.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");

            // The label's StartAndExpand takes the free width, which keeps the checkmark at the
            // row's right end.
            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(20, 5),
                Children =
                    {
                        speedLabel,
                        checkmarkImage
                    }
            };
        }
    }
}
