/*
 * ImageFit is a cached image whose measured size keeps the picture's own aspect ratio, scaled to
 * fit whatever width and height constraints are finite.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class ImageFit : CachedImage
    {
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            // The natural size is measured with no constraints, and it drives every case below.
            var result = base.OnMeasure(double.PositiveInfinity, double.PositiveInfinity);
            // A zero natural size is returned unchanged, which also avoids dividing by a zero
            // width or height.
            if (result.Request.IsZero)
                return result;
            var aspect = result.Request.Width / result.Request.Height;

            if (double.IsInfinity(heightConstraint))
            {
                if (double.IsInfinity(widthConstraint))
                {
                    widthConstraint = result.Request.Width;
                    heightConstraint = result.Request.Height;
                }
                else
                {
                    // Only the width is bounded: a 200x100 image with a width of 300 gets a height
                    // of 150.
                    heightConstraint = widthConstraint * result.Request.Height / result.Request.Width;
                }
            }
            else
            if (double.IsInfinity(widthConstraint))
            {
                widthConstraint = heightConstraint * result.Request.Width / result.Request.Height;
            }
            else
            {
                var ratio = widthConstraint / heightConstraint;

                // Both are bounded, so the image fits inside the box and may be enlarged. A
                // 200x100 image (aspect 2) in a 300x300 box (ratio 1) scales by 1.5 on width,
                // giving 300x150.
                var rescaleFactor = aspect >= ratio ?
                    widthConstraint / result.Request.Width :
                    heightConstraint / result.Request.Height;

                widthConstraint = result.Request.Width * rescaleFactor;
                heightConstraint = result.Request.Height * rescaleFactor;
            }

            result = new SizeRequest(new Size(widthConstraint, heightConstraint));
            return result;
        }
    }
}
