/*
 * Android effect that shows a clear icon at the end side of an EditText and passes its touches to
 * an OnDrawableTouchListener, which empties the text when the icon is tapped. The icon and the
 * listener are set once on attach, and OnDetached leaves both in place.
 */
using Android.Text;
using Android.Views;
using DalleVik.Droid.Effects;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportEffect(typeof(ClearEntryEffect), "ClearEntryEffect")]
namespace DalleVik.Droid.Effects
{
    public class ClearEntryEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            ConfigureControl();
        }

        protected override void OnDetached()
        {
        }

        void ConfigureControl()
        {
            // The cast assumes the native control is an EditText, as for an Entry; any other
            // control type throws InvalidCastException here.
            var editText = (Android.Widget.EditText)Control;
            editText.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Drawable.icon_remove_white_small, 0);
            editText.SetOnTouchListener(new OnDrawableTouchListener());
        }

        private void EditText_FocusChange(object sender, Android.Views.View.FocusChangeEventArgs e)
        {
            var editText = (Android.Widget.EditText)sender;
            if (!e.HasFocus)
                editText.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, 0, 0);
        }
    }
}
