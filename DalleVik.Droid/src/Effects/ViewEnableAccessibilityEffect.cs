/*
 * Marks the native control as important for accessibility and as focusable, so screen readers can
 * reach it. Any exception, including the one a null Control raises, is caught and ignored, and
 * detaching undoes neither setting.
 */
using Android.Text;
using Android.Views;
using DalleVik.Droid.Effects;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportEffect(typeof(ViewEnableAccessibilityEffect), "ViewEnableAccessibilityEffect")]
namespace DalleVik.Droid.Effects
{
    public class ViewEnableAccessibilityEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                var view = Control;
                view.ImportantForAccessibility = ImportantForAccessibility.Yes;
                view.Focusable = true;
            }
            catch
            {
            }
        }

        protected override void OnDetached()
        {
        }
    }
}
