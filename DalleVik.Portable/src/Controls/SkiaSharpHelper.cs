/*
 * Wraps SkiaSharp's drop-shadow filter and uses black at 30% opacity when no color is given.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public static class SkiaSharpHelper
    {
        public static SKImageFilter CreateDropShadow(float offsetX, float offsetY, float blurX, float blurY, Color? color = null)
            => SKImageFilter.CreateDropShadow(offsetX, offsetY, blurX, blurY, (color ?? Color.FromRgba(0, 0, 0, 0.3)).ToSKColor());
    }
}
