/*
 * Draws a ProgressSpinner as a stroked arc on Android, treating Percent as a fraction of a full
 * circle. Element attachment, or the first Percent change, runs Initialize: it sizes the arc from
 * Thickness and Radius in device pixels, creates the paint and sets the color. Later Percent or
 * Color changes recompute the color and sweep, then invalidate the view so OnDraw repaints.
 */
using System;
using System.ComponentModel;

using Android.Content;
using Android.Content.Res;
using Android.Graphics;

using DalleVik.Portable;
using DalleVik.Portable.Controls;

using Splat;

using Xamarin.Forms.Platform.Android;

using AView = Android.Views.View;

[assembly: Xamarin.Forms.ExportRenderer(typeof(DalleVik.Portable.Controls.ProgressSpinner), typeof(DalleVik.Droid.Services.ProgressSpinnerRenderer))]

namespace DalleVik.Droid.Services
{
    using Android.Util;

    public class ProgressSpinnerRenderer : Xamarin.Forms.Platform.Android.AppCompat.ViewRenderer<ProgressSpinner, AView>, IEnableLogger
    {
        private const int AnimationDuration = 250;
        private const float FullCircleAngle = 360;
        private const float ProgressSpinnerStartAngle = 90f;

        private float arcEndAngle;
        private RectF arcRectangle;
        private Color color;
        private float dpiScale;
        private bool isInitialized;
        private float pctTo;
        private float radius;
        private float thickness;
        private Paint paint;

        public ProgressSpinnerRenderer(Context context)
            : base(context)
        {
            var metrics = Resources.System.DisplayMetrics;
            // Density converts Thickness and Radius from Xamarin.Forms units to pixels in
            // Initialize.
            dpiScale = metrics.Density;

            SetBackgroundColor(Color.Transparent);
        }

        protected override void OnDraw(Canvas canvas)
        {
            try
            {
                // Android measures angles clockwise from three o'clock, so 90 starts the arc at
                // the bottom. Drawing errors are logged, not thrown.
                canvas.DrawArc(arcRectangle, ProgressSpinnerStartAngle, arcEndAngle, false, paint);
            }
            catch (Exception ex)
            {
                this.Log().Debug("OnDraw(): " + ex.Message);
            }
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<ProgressSpinner> e)
        {
            base.OnElementChanged(e);
            // A null Element, as when the renderer is detached, leaves everything unchanged.
            if (Element == null)
                return;

            if (!isInitialized)
            {
                Initialize();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == "Percent")
            {
                if (!isInitialized)
                {
                    Initialize();
        }
                else
                {
                    SetPercentages();
                    SetColor();
                    AnimateProgressSpinner();
                }
            }
            else if (e.PropertyName == "Color")
            {
                SetColor();
                AnimateProgressSpinner();
            }
        }

        private void AnimateProgressSpinner()
        {
            pctTo = Element.Percent;
            // Sweep is the fraction times 360, so Percent 0.5 draws 180 degrees. No tween runs
            // here; Invalidate only queues a redraw with the new angle.
            arcEndAngle = FullCircleAngle * pctTo;

            Invalidate();
        }

        private void Initialize()
        {
            if (isInitialized)
                return;

            // Thickness and Radius are read only here, once. Example: Thickness 4, Radius 20 and
            // density 2 give a stroke 8 wide, an inset of 4 and a rectangle from (4,4) to (76,76),
            // so the stroke's outer edge stays inside the 80-pixel square.
            thickness = (float)Element.Thickness * dpiScale;
            float inset = thickness / 2;
            radius = (float)Element.Radius * dpiScale;
            arcRectangle = new RectF(inset, inset, radius * 2 - inset, radius * 2 - inset);

            SetPaint();
            SetPercentages();
            SetColor();

            // Set before AnimateProgressSpinner so later Percent changes take the update path
            // instead of initializing again.
            isInitialized = true;

            AnimateProgressSpinner();
        }

        private void SetColor()
        {
            const float lowPercent = 0.40f;
            const float highPercent = 1.00f;

            var isHighPercentage = pctTo > highPercent;
            var isLowPercentage = pctTo < lowPercent;

            // Outside 0.40 to 1.00 the arc turns red. For example, 0.25 or 1.10 is red, while 0.75
            // uses the element's Color.
            if (isHighPercentage || isLowPercentage)
                color = ColorPalette.VehicleNotificationRed.ToAndroid();
            else // Use the Element color given (default behaviour).
                color = Element.Color.ToAndroid();

            // A Color change that arrives before Initialize can reach this point with no paint
            // yet.
            if (paint == null)
            SetPaint();

            paint.Color = color;
        }

        private void SetPaint()
        {
            paint = new Paint();
            paint.SetStyle(Paint.Style.Stroke);
            paint.StrokeWidth = thickness;
        }

        private void SetPercentages()
        {
            pctTo = Element.Percent;
        }
    }
}
