/*
 * When the effect attaches, sets the platform text view's size from the Forms element's font size,
 * independent of the system font scale.
 */
using Android.Util;
using Android.Widget;
using DalleVik.Droid.Effects;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportEffect(typeof(DalleVik.Droid.Effects.IgnoreFontScalingEffect), "IgnoreFontScalingEffect")]

namespace DalleVik.Droid.Effects
{
    public class IgnoreFontScalingEffect : PlatformEffect
    {
        public IgnoreFontScalingEffect()
        {
        }

        protected override void OnAttached()
        {
            // Elements without a font size, or controls that are not a TextView, are left
            // untouched.
            if (Element is IFontElement fontElement)
            {
                if (Control is TextView textView)
                {
                    // Dip units ignore the user's system font scale. The size is the Forms
                    // FontSize times density only.
                    textView.SetTextSize(ComplexUnitType.Dip, (float)fontElement.FontSize);
                }
            }
        }

        /// <summary>
        /// Nothing is restored here, so the fixed size stays after the effect is removed.
        /// </summary>
        protected override void OnDetached()
        {
        }
    }
}
