/*
 * An Image with fit and anchor settings for use as a background. ImageWidth and ImageHeight
 * measure with infinite bounds on each read, giving the image's unconstrained requested size.
 */
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public enum BackgroundPlateFit
    {
        None,
        FitHorizontally,
        FitVertically
    }

    public class BackgroundPlate : Image
    {
        public BackgroundPlateFit Fit { get; set; }

        public Point Anchor { get; set; }

        public double ImageWidth => Measure(double.PositiveInfinity, double.PositiveInfinity).Request.Width;

        public double ImageHeight => Measure(double.PositiveInfinity, double.PositiveInfinity).Request.Height;
    }
}
