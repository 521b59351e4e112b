using Android.Text;
using Android.Views;
using DalleVik.Droid.Effects;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportEffect(typeof(ViewDisableAccessibilityEffect), "ViewDisableAccessibilityEffect")]
namespace DalleVik.Droid.Effects
{
    public class ViewDisableAccessibilityEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                // Hides this control from screen readers; a control that rejects the value is left
                // unchanged.
                Control.ImportantForAccessibility = ImportantForAccessibility.No;
            }
            catch
            {
                // Likely an exception is caused if the control does not accept the "no" value for important for accessibility..
            }
        }

        protected override void OnDetached()
        {
        }
    }
}
