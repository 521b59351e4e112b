/*
 * Makes an EditText select all of its text whenever it gains focus, and turns that behaviour off
 * again when the effect is detached.
 */
using Android.Text;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportEffect(typeof(DalleVik.Droid.Effects.SelectAllTextEffect), "SelectAllTextEffect")]

namespace DalleVik.Droid.Effects
{
    public class SelectAllTextEffect : PlatformEffect
    {
        private EditText EditText => (EditText)Control;

        protected override void OnAttached()
        {
            EditText?.SetSelectAllOnFocus(true);
        }

        protected override void OnDetached()
        {
            EditText?.SetSelectAllOnFocus(false);
        }
    }
}
