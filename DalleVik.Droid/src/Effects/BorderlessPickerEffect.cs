/*
 * Strips the margins, padding and background from a picker's native PickerEditText so it draws
 * flush and without a border. Any other control type is left alone. Nothing is restored on detach.
 */
using Android.Graphics;
using Android.Views;
using DalleVik.Droid.Effects;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportEffect(typeof(DalleVik.Droid.Effects.BorderlessPickerEffect), "BorderlessPickerEffect")]

namespace DalleVik.Droid.Effects
{
    public class BorderlessPickerEffect : PlatformEffect
    {
        public BorderlessPickerEffect()
        {
            
        }

        protected override void OnAttached()
        {
            if (Control is PickerEditText)
            {
                // The layout parameters are copied into a MarginLayoutParams so the margins can be
                // zeroed while the other layout values are kept.
                var param = new ViewGroup.MarginLayoutParams(Control.LayoutParameters);
                param.SetMargins(0, 0, 0, 0);
                Control.LayoutParameters = param;
                Control.SetBackgroundColor(Color.Transparent);
                Control.LayoutParameters = param;
                Control.SetPadding(0, 0, 0, 0);
            }
        }
        protected override void OnDetached()
        {
        }
    }
}
