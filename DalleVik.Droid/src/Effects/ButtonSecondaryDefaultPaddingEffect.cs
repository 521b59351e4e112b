/*
 * Gives a Material button a fixed padding of 10 on the left and right and 6 on the top and bottom.
 * These are raw pixels, not scaled by density. Other control types are ignored, and nothing is
 * reset on detach.
 */
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Button;
using DalleVik.Droid.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

[assembly: Xamarin.Forms.ExportEffect(typeof(DalleVik.Droid.Effects.ButtonSecondaryDefaultPaddingEffect), "ButtonSecondaryDefaultPaddingEffect")]

namespace DalleVik.Droid.Effects
{
    public class ButtonSecondaryDefaultPaddingEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            if (Control is MaterialButton button)
            {
                button.SetPadding(10, 6, 10, 6);
            }
        }

        protected override void OnDetached()
        {
        }
    }
}
