/*
 * Draws a rounded card with a drop shadow on the Skia canvas view SkiaFrame and hosts a
 * caller-supplied view inside FrameContent; while IsLoading is true, the card is filled with a
 * moving light-grey gradient instead of plain white. The offset, blur, radius and shadow-colour
 * properties each request a redraw when changed, so OnFrameViewPaintSurface always paints with
 * their current values. A timer, started by the constructor or by IsLoading turning true, turns
 * the stopwatch time into a phase and redraws on each tick. It stops the timer and the stopwatch
 * on the first tick that finds IsLoading false, and timerRunning keeps a second timer from
 * starting while one is active.
 */
using System;
using System.Diagnostics;
using DalleVik.Portable.Extensions;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SkiaFrameWithShadow : Grid, IEnableLogger
    {
        /// <summary>
        /// Length in milliseconds of one shimmer cycle; the elapsed time is taken modulo this value
        /// to get the phase.
        /// </summary>
        private const int Duration = 1000;
        /// <summary>
        /// Animation phase in the range 0 (inclusive) to 1 (exclusive), written by OnTimerTick and
        /// read by the paint handler to shift the gradient.
        /// </summary>
        private float translation;
        /// <summary>
        /// The stopwatch is stopped but never reset, so elapsed time builds up across loading
        /// periods and the shimmer resumes from the phase where it last stopped.
        /// </summary>
        private Stopwatch stopwatch = new Stopwatch();
        /// <summary>
        /// True while a Device timer is active; OnIsLoadingChanged checks it so repeated true
        /// values don't start parallel timers.
        /// </summary>
        private bool timerRunning;

        /// <summary>
        /// OneWay binding; OnIsLoadingChanged starts the animation when the value becomes true.
        /// </summary>
        public static readonly BindableProperty IsLoadingProperty =
                  BindableProperty.Create(nameof(IsLoading), typeof(bool), typeof(SkiaFrameWithShadow), default(bool), BindingMode.OneWay, propertyChanged: OnIsLoadingChanged);
        public bool IsLoading
        {
            get => (bool)GetValue(IsLoadingProperty);
            set
            {
                // Returns early on an equal value, so SetValue and the explicit change
                // notification are skipped.
                if (IsLoading == value)
                {
                    return;
                }
                SetValue(IsLoadingProperty, value);
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public SkiaFrameWithShadow()
        {
            InitializeComponent();
            // The timer starts even when IsLoading is still false; in that case its first tick
            // paints once, then stops the timer and the stopwatch.
            AnimateBackground();
        }

        /// <summary>
        /// Starts the stopwatch and a 12 ms redraw timer, roughly 83 ticks per second. The
        /// constructor calls it, and OnIsLoadingChanged calls it again when no timer is running.
        /// </summary>
        void AnimateBackground()
        {
            timerRunning = true;
            stopwatch.Start();

            // Continually invalidate the surface
            Device.StartTimer(TimeSpan.FromMilliseconds(12), OnTimerTick);
        }

        private bool OnTimerTick()
        {
            try
            {
                // Calculate the animation
                translation = stopwatch.ElapsedMilliseconds % Duration / (float)Duration;

                // The redraw happens before the IsLoading check, so the tick that ends the
                // animation still repaints the card in its static form.
                SkiaFrame.InvalidateSurface();

                // Returning true keeps Device.StartTimer repeating; returning false ends this
                // timer.
                if (IsLoading) return true;
                stopwatch.Stop();
                timerRunning = false;
                return false;
            }
            catch (Exception e)
            {
                // Clearing timerRunning lets a later IsLoading change to true start a fresh timer
                // after a failed tick.
                this.Log().Error(e, "Handled exception on timer tick (SKCanvasView.InvalidateSurface?).");
                timerRunning = false;
                return false; //on error nothing we can do here - most probably not visible.
            }
        }

        /// <summary>
        /// Starts the animation only for a new value of true with no timer running, and requests a
        /// redraw in every case, so turning loading off repaints without waiting for the next tick.
        /// </summary>
        public static void OnIsLoadingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var skiaFrameWithShadow = bindable as SkiaFrameWithShadow;
            try
            {
                // If a timer is still running because its last tick has not yet seen IsLoading
                // false, setting true again lets that timer continue instead of starting another.
                if (skiaFrameWithShadow != null && (bool)newValue && !skiaFrameWithShadow.timerRunning)
                    skiaFrameWithShadow.AnimateBackground();
                skiaFrameWithShadow?.SkiaFrame.InvalidateSurface();
            }
            catch (Exception e)
            {
                skiaFrameWithShadow.Log().Error(e, "Handled exception in OnIsLoadingChanged - SKCanvasView.InvalidateSurface.");
            }
        }

        /// <summary>
        /// Horizontal shadow offset, passed to SkiaSharpHelper.CreateDropShadow together with
        /// OffsetY, BlurX, BlurY and ShadowColor.
        /// </summary>
        public static readonly BindableProperty OffsetXProperty =
            BindableProperty.Create(nameof(OffsetX), typeof(float), typeof(SkiaFrameWithShadow), default(float), BindingMode.OneWay, propertyChanged: OnOffsetXChanged);

        /// <summary>
        /// This callback and the matching ones for OffsetY, BlurX, BlurY, Radius and ShadowColor
        /// only request a redraw; any exception from InvalidateSurface is logged and not rethrown.
        /// </summary>
        public static void OnOffsetXChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var skiaFrameWithShadow = bindable as SkiaFrameWithShadow;
            try
            {
                skiaFrameWithShadow?.SkiaFrame.InvalidateSurface();
            }
            catch (Exception e)
            {
                skiaFrameWithShadow.Log().Error(e, "Handled exception in OnOffsetXChanged - SKCanvasView.InvalidateSurface.");
            }
        }

        public float OffsetX
        {
            get => (float)GetValue(OffsetXProperty);
            set
            {
                if (OffsetX == value)
                {
                    return;
                }
                SetValue(OffsetXProperty, value);
                OnPropertyChanged(nameof(OffsetX));
            }
        }

        public static readonly BindableProperty OffsetYProperty =
            BindableProperty.Create(nameof(OffsetY), typeof(float), typeof(SkiaFrameWithShadow), default(float), BindingMode.OneWay, propertyChanged: OnOffsetYChanged);

        public static void OnOffsetYChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var skiaFrameWithShadow = bindable as SkiaFrameWithShadow;
            try
            {
                skiaFrameWithShadow?.SkiaFrame.InvalidateSurface();
            }
            catch (Exception e)
            {
                skiaFrameWithShadow.Log().Error(e, "Handled exception in OnOffsetYChanged - SKCanvasView.InvalidateSurface.");
            }
        }

        public float OffsetY
        {
            get => (float)GetValue(OffsetYProperty);
            set
            {
                if (OffsetY == value)
                {
                    return;
                }
                SetValue(OffsetYProperty, value);
                OnPropertyChanged(nameof(OffsetY));
            }
        }

        public static readonly BindableProperty BlurXProperty =
            BindableProperty.Create(nameof(BlurX), typeof(float), typeof(SkiaFrameWithShadow), default(float), BindingMode.OneWay, propertyChanged: OnBlurXChanged);

        public static void OnBlurXChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var skiaFrameWithShadow = bindable as SkiaFrameWithShadow;
            try
            {
                skiaFrameWithShadow?.SkiaFrame.InvalidateSurface();
            }
            catch (Exception e)
            {
                skiaFrameWithShadow.Log().Error(e, "Handled exception in OnBlurXChanged - SKCanvasView.InvalidateSurface.");
            }
        }

        public float BlurX
        {
            get => (float)GetValue(BlurXProperty);
            set
            {
                if (BlurX == value)
                {
                    return;
                }
                SetValue(BlurXProperty, value);
                OnPropertyChanged(nameof(BlurX));
            }
        }

        public static readonly BindableProperty BlurYProperty =
            BindableProperty.Create(nameof(BlurY), typeof(float), typeof(SkiaFrameWithShadow), default(float), BindingMode.OneWay, propertyChanged: OnBlurYChanged);

        public static void OnBlurYChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var skiaFrameWithShadow = bindable as SkiaFrameWithShadow;
            try
            {
                skiaFrameWithShadow?.SkiaFrame.InvalidateSurface();
            }
            catch (Exception e)
            {
                skiaFrameWithShadow.Log().Error(e, "Handled exception in OnBlurYChanged - SKCanvasView.InvalidateSurface.");
            }
        }

        public float BlurY
        {
            get => (float)GetValue(BlurYProperty);
            set
            {
                if (BlurY == value)
                {
                    return;
                }
                SetValue(BlurYProperty, value);
                OnPropertyChanged(nameof(BlurY));
            }

        }

        /// <summary>
        /// TwoWay int used as both the x and y corner radius of the card.
        /// </summary>
        public static readonly BindableProperty RadiusProperty =
                  BindableProperty.Create(nameof(Radius), typeof(int), typeof(SkiaFrameWithShadow), default(int), BindingMode.TwoWay, propertyChanged: OnRadiusChanged);

        public static void OnRadiusChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var skiaFrameWithShadow = bindable as SkiaFrameWithShadow;
            try
            {
                skiaFrameWithShadow?.SkiaFrame.InvalidateSurface();
            }
            catch (Exception e)
            {
                skiaFrameWithShadow.Log().Error(e, "Handled exception in OnRadiusChanged - SKCanvasView.InvalidateSurface.");
            }
        }

        public int Radius
        {
            get => (int)GetValue(RadiusProperty);
            set
            {
                if (Radius == value)
                {
                    return;
                }
                SetValue(RadiusProperty, value);
                OnPropertyChanged(nameof(Radius));
            }
        }

        public static readonly BindableProperty ShadowColorProperty =
                  BindableProperty.Create(nameof(ShadowColor), typeof(Color), typeof(SkiaFrameWithShadow), null, BindingMode.TwoWay, propertyChanged: OnShadowColorChanged);

        public static void OnShadowColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var skiaFrameWithShadow = bindable as SkiaFrameWithShadow;
            try
            {
                skiaFrameWithShadow?.SkiaFrame.InvalidateSurface();
            }
            catch (Exception e)
            {
                skiaFrameWithShadow.Log().Error(e, "Handled exception in OnShadowColorChanged - SKCanvasView.InvalidateSurface.");
            }
        }

        public Color ShadowColor
        {
            get => (Color)GetValue(ShadowColorProperty);
            set
            {
                if (ShadowColor == value)
                {
                    return;
                }
                SetValue(ShadowColorProperty, value);
                OnPropertyChanged(nameof(ShadowColor));
            }
        }

        /// <summary>
        /// Paints one frame: the shimmer gradient while IsLoading is true, otherwise solid white,
        /// with the same shadow filter in both cases.
        /// </summary>
        protected void OnFrameViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            var info = args.Info;
            var canvas = args.Surface.Canvas;

            // Clearing first removes the previous frame, so the moving gradient leaves no trail.
            canvas.Clear();
            canvas.Save();

            if (IsLoading)
            {
                using (var paint = new SKPaint())
                {
                    // The shift grows linearly with the phase, e.g. a 300 px wide canvas at phase
                    // 0.35 gives (300 + 20) * 2 * 0.35 = 224 px.
                    var finalTranslation = (info.Width + 20) * 2 * translation;

                    paint.ImageFilter = SkiaSharpHelper.CreateDropShadow(OffsetX, OffsetY, BlurX, BlurY,  ShadowColor);
                    // The gradient spans from 20 px left of the canvas to 20 px past its right
                    // edge, going from the first colour at position 0 to the second at 0.5. Mirror
                    // tiling reflects it outside that span, so the translated shader still covers
                    // the whole card.
                    paint.Shader = SKShader.CreateLinearGradient(new SKPoint(-20, 0),
                        new SKPoint(info.Width+20, 0),
                        new[] { Color.FromHex("FAFAFA").ToSKColor(), Color.FromHex("F5F5F5").ToSKColor() },
                        new[] { 0.0F, 0.5f },
                        SKShaderTileMode.Mirror, SKMatrix.CreateTranslation(finalTranslation, 0));

                    // The card is inset 20 px on every side, e.g. a 300 by 200 canvas gives a 260
                    // by 160 card, which leaves canvas space around it where the shadow can show.
                    canvas.DrawRoundRect(new SKRect(20, 20, info.Width - 20, info.Height - 20), Radius, Radius, paint);
                }
            }
            else
            {
                using (var paint = new SKPaint())
                {
                    // The static card uses the same rectangle and shadow as the loading state, so
                    // switching between the two changes only the fill.
                    paint.Color = SKColors.White;
                    paint.ImageFilter = SkiaSharpHelper.CreateDropShadow(OffsetX, OffsetY, BlurX, BlurY, ShadowColor);

                    canvas.DrawRoundRect(new SKRect(20, 20, info.Width - 20, info.Height - 20), Radius, Radius, paint);
                }
            }

        }

        /// <summary>
        /// TwoWay View property whose value is forwarded to the FrameContent child rather than to
        /// the Grid itself.
        /// </summary>
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View),
            typeof(SkiaFrameWithShadow), default(View), BindingMode.TwoWay, propertyChanged: OnContentChanged);

        /// <summary>
        /// Copies each new view into FrameContent.Content, so the caller's view sits inside the
        /// named child from the XAML.
        /// </summary>
        public static void OnContentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as SkiaFrameWithShadow).FrameContent.Content = (View)newValue;
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set
            {
                // object.Equals skips the update when the same view, or an equal one, is assigned
                // again.
                if (Equals(Content, value)) return;
                SetValue(ContentProperty, value);
                OnPropertyChanged(nameof(Content));
            }
        }   
    }
}
