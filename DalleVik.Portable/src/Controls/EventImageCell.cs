/*
 * Image cell for an ImageScrollView that loads a cached, aspect-filled picture behind a
 * placeholder, passes taps to the scroll view's TapImageCommand with the cell's binding context,
 * and keeps its width at 120 or more.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class EventImageCell : CachedImage
    {
        private ImageScrollView scroll;

        public EventImageCell(ImageScrollView scroll)
        {
            this.scroll = scroll;

            DownsampleUseDipUnits = true;
            LoadingPlaceholder = "IconPlaceholderPhoto.png";
            BackgroundColor = ColorPalette.Gray;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            Aspect = Aspect.AspectFill;
            CacheDuration = System.TimeSpan.FromDays(7);

            var tapRecognizer = new TapGestureRecognizer();
            tapRecognizer.Tapped += (s, e) =>
            {
                // Runs the scroll view's command with this cell's bound item, or does nothing if
                // no command is set.
                scroll.TapImageCommand?.Execute(BindingContext);
            };

            GestureRecognizers.Add(tapRecognizer);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // Widths of 0 and -1 mean no real size yet; any other width under 120 is raised, so 80
            // becomes 120 for the request, the downsample size and the base layout.
            if(width != 0 && width != -1.0 && width < 120d)
            {
                WidthRequest = 120d;
                DownsampleWidth = 120d;
                base.OnSizeAllocated(120d, height);
            }
            else
            {
                base.OnSizeAllocated(width, height);
            }
        }
    }
}
