/*
 * Shows one ride image as a cached tile that fills its space and forwards taps to the owning
 * scroll view's TapImageCommand. It also keeps the tile at least 75 wide, calling RedrawAyvri on
 * the scroll view whenever it widens one.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class RideImageCell : CachedImage
    {
        readonly ImageScrollView scroll;
        public RideImageCell(ImageScrollView scroll)
        {
            this.scroll = scroll;
            DownsampleUseDipUnits = true;
            LoadingPlaceholder = "IconPlaceholderPhoto.png";
            BackgroundColor = ColorPalette.Gray;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            Aspect = Aspect.AspectFill;
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += (s, e) =>
            {
                // BindingContext is read at tap time, so a rebound cell sends its current item.
                scroll.TapImageCommand.Execute(BindingContext);
            };
            GestureRecognizers.Add(tapGesture);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // Widths of 0 and -1 pass through unchanged; a width of 60 is laid out as 75 and
            // downsampled to match.
            if (width != 0 && width != -1 && width < 75)
            {
                WidthRequest = 75;
                DownsampleWidth = 75;
                base.OnSizeAllocated(75, height);

                scroll.RedrawAyvri();
            }
            else
                base.OnSizeAllocated(width, height);
        }
    }
}
