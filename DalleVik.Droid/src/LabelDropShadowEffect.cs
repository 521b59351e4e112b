/*
 * Applies the shadow settings of the shared LabelDropShadowEffect found on the element to the
 * native TextView through SetShadowLayer. Detaching does nothing, so the shadow stays in place.
 */
using Android.Widget;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using DalleVik.Portable;
using DalleVik.Portable.Effects;

[assembly: Xamarin.Forms.ExportEffect(typeof(DalleVik.Droid.LabelDropShadowEffect), "LabelDropShadowEffect")]

namespace DalleVik.Droid
{
    public class LabelDropShadowEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            // Any failure is swallowed; for example, a control that is not a TextView makes
            // control null, and the call then throws.
            try {
                var control = Control as TextView;
                // Only the first matching effect on the element is used; with none, nothing
                // changes.
                var effect = (DalleVik.Portable.Effects.LabelDropShadowEffect)Element.Effects.FirstOrDefault(e => e is DalleVik.Portable.Effects.LabelDropShadowEffect);
                if (effect != null) {

                    // need to keep floats in float form, I tried double and it didn't work
                    float r = effect.ShadowRadius;
                    Android.Graphics.Color c = effect.Color.ToAndroid();
                    float x = effect.ShadowOffsetX;
                    float y = effect.ShadowOffsetY;
                    control.SetShadowLayer(r, x, y, c);
                }
            } catch (Exception) {}
        }

        protected override void OnDetached()
        {
        }
    }
}
