/*
 * Turns off Android's all-caps button text while attached and turns it back on when detached; the
 * as-cast makes both do nothing for a control that is not a Button.
 */
using Android.Widget;
using DalleVik.Droid.Effects;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportEffect(typeof(NoCapsButtonTextEffect), "NoCapsButtonTextEffect")]
namespace DalleVik.Droid.Effects
{
    public class NoCapsButtonTextEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            SetCaps(false);
        }

        protected override void OnDetached()
        {
            SetCaps(true);
        }

        private void SetCaps(bool caps)
        {
            (Control as Button)?.SetAllCaps(caps);
        }
    }
}
