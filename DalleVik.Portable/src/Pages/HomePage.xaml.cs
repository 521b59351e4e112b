/*
 * Home tab page whose constructor loads its XAML and turns on the logo. It also has two SkiaSharp
 * paint-surface handlers, each of which clears its canvas and redraws it from the current surface
 * size. SkiaArcOnPaint draws a header shape whose bottom edge depends on the app SKU, filled with
 * a shadowed gradient and outlined. SkiaHomePageBackgroundOnPaint fills the whole canvas with a
 * vertical multi-stop gradient.
 */
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Svg;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : TabPageBase
    {

        /// <summary>
        /// Gates the Debug.WriteLine trace messages. It is false here, so the traces stay off
        /// unless this value is changed.
        /// </summary>
        readonly bool showDebugInfo = false;

        public HomePage(IEventHub eventHub)
        {
            if (showDebugInfo) Debug.WriteLine("HomePage: Construct");
            // Exceptions from InitializeComponent or ShowLogo are written to the console and
            // swallowed, so the constructor still finishes if XAML loading fails.
            try
            {
                InitializeComponent();

                ShowLogo = true;

                if (showDebugInfo) Debug.WriteLine("HomePage: Construct Complete");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            if (showDebugInfo) Debug.WriteLine("HomePage: Constructed");
        }

        public override bool IsTabVisible => base.IsTabVisible;

        void SkiaArcOnPaint(object sender, SKPaintSurfaceEventArgs args)
        {
            if (showDebugInfo) Debug.WriteLine("HomePage: SkiaArcOnPaint");
            SKImageInfo info = args.Info;
            SKCanvas canvas = args.Surface.Canvas;

            canvas.Clear();

            // Thin light grey outline that is drawn over the filled shape.
            var strokePaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = Xamarin.Forms.Color.FromHex("e1e1e1").ToSKColor(),
                StrokeWidth = 1
            };

            var drawShadowPaint = new SKPaint
            {
                Style = SKPaintStyle.Fill,

            };

            drawShadowPaint.ImageFilter = SkiaSharpHelper.CreateDropShadow(0, 10, 5, 10);
            // Vertical gradient from white at the top to F0F0F0 at the full canvas height.
            drawShadowPaint.Shader = SKShader.CreateLinearGradient(new SKPoint(0, 0), new SKPoint(0, info.Height), new[] { SKColors.White, Color.FromHex("F0F0F0").ToSKColor() }, null, SKShaderTileMode.Repeat);

            // A new path starts at (0,0), so the first LineTo draws the left edge downward from
            // the top-left corner.
            using var path = new SKPath();

            // The first cubic control point equals the start point. For H=300, both ends sit at
            // y=280 with the middle control at y=201, so the bottom edge bows upward.
            if (AppConfig.AppSku == AppSku.IND)
            {
                path.LineTo(0, info.Height - 20);
                path.CubicTo(0, info.Height - 20, info.Width / 2, info.Height * 0.67f, info.Width, info.Height - 20);
                path.LineTo(info.Width, 0);
                path.LineTo(0, 0);
            }
            else
            {
                
                // The bottom edge is a trapezoidal notch. For W=1000 and H=300, it runs (0,238) to
                // (180,210) to (820,210) to (1000,238).
                path.LineTo(0, info.Height * 0.86f - 20);
                path.LineTo(info.Width * 0.18f, info.Height * 0.7f);
                path.LineTo(info.Width - (info.Width * 0.18f), info.Height * 0.7f);
                path.LineTo(info.Width, info.Height * 0.86f - 20);
                path.LineTo(info.Width, 0);
                path.LineTo(0, 0);
            }

            // The fill goes first, so the stroke stays visible on top of it.
            canvas.DrawPath(path, drawShadowPaint);
            canvas.DrawPath(path, strokePaint);
        }


        void SkiaHomePageBackgroundOnPaint(object sender, SKPaintSurfaceEventArgs args)
        {
            if (showDebugInfo) Debug.WriteLine("HomePage: SkiaHomePageBackgroundOnPaint");
            SKImageInfo info = args.Info;
            SKCanvas canvas = args.Surface.Canvas;

            canvas.Clear();
            var drawShadowPaint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
            };

            // The stops fall at 0%, 15%, 45% and 69% of the height. Clamp holds f2f2f2 from 69%
            // down to the bottom.
            drawShadowPaint.Shader = SKShader.CreateLinearGradient(new SKPoint(0, 0), new SKPoint(0, info.Height), new[] { Color.FromHex("f2f2f2").ToSKColor(), Color.FromHex("dedede").ToSKColor(), Color.FromHex("ffffff").ToSKColor(), Color.FromHex("f2f2f2").ToSKColor() }, new float[] { 0, 0.15f,0.45f,0.69f }, SKShaderTileMode.Clamp);

            using var path = new SKPath();
           
                canvas.DrawRect(0, 0, info.Width, info.Height, drawShadowPaint);
            
            
        }
    }
}
