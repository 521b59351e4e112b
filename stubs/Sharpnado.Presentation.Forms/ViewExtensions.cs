// Stand-in for Sharpnado.Presentation.Forms.Helpers.ViewExtensions (the colour animation helper).
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Sharpnado.Presentation.Forms.Helpers
{
    public static class ViewExtensions
    {
        public static Task<bool> ColorTo(this VisualElement self, Color fromColor, Color toColor, Action<Color> callback, uint length = 250, Easing easing = null)
        {
            Color Transform(double t) => Color.FromRgba(
                fromColor.R + t * (toColor.R - fromColor.R),
                fromColor.G + t * (toColor.G - fromColor.G),
                fromColor.B + t * (toColor.B - fromColor.B),
                fromColor.A + t * (toColor.A - fromColor.A));
            var done = new TaskCompletionSource<bool>();
            self.Animate(nameof(ColorTo), t => callback(Transform(t)), 16, length, easing, (v, cancelled) => done.SetResult(cancelled));
            return done.Task;
        }
    }
}
