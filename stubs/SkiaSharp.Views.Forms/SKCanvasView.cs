// Stand-in for SkiaSharp.Views.Forms.SKCanvasView: with no screen, each invalidation paints an offscreen surface of the view's size.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>
        /// Paints at once, on a throwaway offscreen surface. SkiaSharp's view instead repaints its
        /// on-screen surface on a later draw.
        /// </summary>
        public void InvalidateSurface()
        {
            var info = new SKImageInfo((int)Math.Ceiling(Width), (int)Math.Ceiling(Height));
            if (info.Width <= 0 || info.Height <= 0 || PaintSurface == null)
                return;
            using (var surface = SKSurface.Create(info))
                PaintSurface(this, new SKPaintSurfaceEventArgs(surface, info));
        }
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color) =>
            new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
    }
}
