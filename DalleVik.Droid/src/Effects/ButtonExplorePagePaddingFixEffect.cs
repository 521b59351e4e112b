/*
 * Adjusts the padding of a Material button so its content sits vertically centred within an ideal
 * height. On attach it sets 12 dp of horizontal padding and subscribes to layout changes. After
 * each layout with a positive height, it recalculates the top and bottom padding from the actual
 * height, and OnDetached removes that subscription.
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
using Application = Android.App.Application;
using Button = Xamarin.Forms.Button;

[assembly: Xamarin.Forms.ExportEffect(typeof(DalleVik.Droid.Effects.ButtonExplorePagePaddingFixEffect), "ButtonExplorePagePaddingFixEffect")]

namespace DalleVik.Droid.Effects
{
    public class ButtonExplorePagePaddingFixEffect : PlatformEffect
    {
        /// <summary>
        /// Both constants are in dp and are multiplied by the display density before use.
        /// </summary>
        private const int TopImageButtonSecondaryIdealHeight = 102;
        private const int TopImageButtonSecondaryBaselinePadding = 8;

        public ButtonExplorePagePaddingFixEffect()
        {
        }

        protected override void OnAttached()
        {
            if (Control is MaterialButton button)
            {
                float density = Application.Context.Resources.DisplayMetrics.Density;
                int padding = (int)(12.0f * density);
                button.SetPadding(padding, button.PaddingTop, padding, button.PaddingBottom);
                Control.LayoutChange += Control_LayoutChange;
            }
        }

        protected override void OnDetached()
        {
            if (Control is MaterialButton)
            {
                Control.LayoutChange -= Control_LayoutChange;
            }
        }

        private void Control_LayoutChange(object sender, View.LayoutChangeEventArgs args)
        {
            // A zero or negative height means the view has not been laid out yet, so there is
            // nothing to centre.
            if (args.Bottom - args.Top <= 0)
            {
                return;
            }

            if (!(Control is MaterialButton button) || !(Element is Button formsButton))
            {
                return;
            }

            float density = Application.Context.Resources.DisplayMetrics.Density;
            int padding = (int)(TopImageButtonSecondaryBaselinePadding * density);
            float idealHeight = TopImageButtonSecondaryIdealHeight * density;

            // Half of the height beyond the ideal height goes to each side, minus half the height
            // of the lines after the first. For example, at density 2 with a height of 240 px, the
            // ideal height is 204 and the remainder is 36, giving 18. Two lines of 20 px remove
            // 10, so the result is 8, and each side gets 16 + 8 = 24 px. A button shorter than the
            // ideal height gets less than the 8 dp baseline.
            var remainingAdditionalHeight = args.Bottom - args.Top - idealHeight;
            int additionalMultilinePadding = button.LineCount * button.LineHeight - button.LineHeight;
            int resultPadding = ((int)(remainingAdditionalHeight / 2) - additionalMultilinePadding / 2);

            button.SetPadding(button.PaddingLeft, padding + resultPadding, button.PaddingRight, padding + resultPadding);
        }
    }
}
