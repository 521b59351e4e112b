/*
 * Fixes the native button's padding at zero horizontally and 3 dp vertically, reapplying it after
 * every layout pass while the effect is attached.
 */
using Android.App;
using Android.Widget;
using DalleVik.Droid.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;
using Application = Android.App.Application;
using Button = Android.Widget.Button;

[assembly: Xamarin.Forms.ExportEffect(typeof(DalleVik.Droid.Effects.ButtonNavigateToUITweaksEffect), "ButtonNavigateToUITweaksEffect")]

namespace DalleVik.Droid.Effects
{
    public class ButtonNavigateToUITweaksEffect : PlatformEffect
    {
        public ButtonNavigateToUITweaksEffect()
        {

        }

        protected override void OnAttached()
        {
            Control.LayoutChange += Control_LayoutChange;
        }

        protected override void OnDetached()
        {
            Control.LayoutChange -= Control_LayoutChange;
        }

        private void Control_LayoutChange(object sender, View.LayoutChangeEventArgs e)
        {
            // The density is read on each layout pass, so the value follows the current display
            // metrics. At density 2, the padding is 6 px at the top and bottom.
            int paddingTopBottom = (int)(3.0f * Application.Context.Resources.DisplayMetrics.Density);
            (Control as Button).SetPadding(0, paddingTopBottom, 0, paddingTopBottom);
        }
    }
}
