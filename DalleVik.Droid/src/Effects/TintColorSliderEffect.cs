/*
 * Colours a slider's native progress and thumb drawables with colour filters. The filters are
 * applied once, on attach, and are not removed on detach.
 */
using Android.Graphics;
using Android.Widget;
using DalleVik.Droid.Effects;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportEffect(typeof(DalleVik.Droid.Effects.TintColorSliderEffect), "TintColorSliderEffect")]

namespace DalleVik.Droid.Effects
{
    public partial class TintColorSliderEffect : PlatformEffect
    {
        /// <summary>
        /// Tints the track and thumb with the slider's own track and thumb colours, where it sets them.
        /// </summary>
        protected override void OnAttached()
        {
            // Both checks must pass. The native control must be a SeekBar and the element a Forms
            // Slider.
            if (Control is SeekBar seekBar && Element is Xamarin.Forms.Slider slider)
            {
                // A colour left at Color.Default means no filter is applied, so the platform's own
                // colour stays. The null-conditional call skips a missing drawable.
                if (slider.MinimumTrackColor != Xamarin.Forms.Color.Default)
                    seekBar.ProgressDrawable?.SetColorFilter(slider.MinimumTrackColor.ToAndroid(), PorterDuff.Mode.SrcIn);
                // SrcIn recolours every visible pixel of the thumb and keeps its transparency.
                if (slider.ThumbColor != Xamarin.Forms.Color.Default)
                    seekBar.Thumb?.SetColorFilter(slider.ThumbColor.ToAndroid(), PorterDuff.Mode.SrcIn);
            }
        }

        protected override void OnDetached()
        {
        }
    }
}
