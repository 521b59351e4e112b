/*
 * Gives the native view of an element an elevation shadow. It reads the shared
 * LayoutDropShadowEffect on the element, sets a bounds-shaped outline and converts the effect's
 * elevation from dips to whole pixels.
 */
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Widget;
using DalleVik.Portable;
using DalleVik.Portable.Effects;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.FastRenderers;

[assembly: Xamarin.Forms.ExportEffect(typeof(DalleVik.Droid.LayoutDropShadowEffect), "LayoutDropShadowEffect")]

namespace DalleVik.Droid
{
    public class LayoutDropShadowEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            try {
                var effect = (DalleVik.Portable.Effects.LayoutDropShadowEffect)this.Element.Effects.FirstOrDefault(e => e is DalleVik.Portable.Effects.LayoutDropShadowEffect);
                if (effect != null) {
                    // Control can be null for layouts, so Container is used instead.
                    var layout = this.Control ?? this.Container;
                    if (layout != null) { // just to make sure platform-specific attachments don't crash
                        layout.OutlineProvider = Android.Views.ViewOutlineProvider.Bounds;
                        // ApplyDimension multiplies dips by the display density and the cast
                        // truncates: 4 dp at density 2.625 gives 10.5, then 10 pixels.
                        layout.Elevation = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, effect.Elevation, MainActivity.Activity.Resources.DisplayMetrics);
                    }
                }
            } catch (Exception ex) {
                System.Console.WriteLine("Cannot set property on attached control. Error: " + ex.Message);
            }
        }


        protected override void OnDetached()
        {
        }
    }
}
