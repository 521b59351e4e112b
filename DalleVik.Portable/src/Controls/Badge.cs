/*
 * A red rounded frame holding a small, white, centered label; callers set its text through Label.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class Badge : Frame
    {
        public Label Label { get; } = new Label { TextColor = Color.White, FontSize = 11, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };

        public Badge()
        {
            Padding = new Thickness(5, 1);
            CornerRadius = 9;
            HasShadow = false;
            BackgroundColor = ColorPalette.ActiveAlertRed;
            Content = Label;
        }
    }
}
