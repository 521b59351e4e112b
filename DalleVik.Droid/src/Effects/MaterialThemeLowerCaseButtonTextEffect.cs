/*
 * Turns off all-caps text when the effect's Control is a MaterialButtonRenderer. Otherwise it does
 * nothing, and it changes nothing on detach.
 */
using Xamarin.Forms.Platform.Android;

using DalleVik.Droid.Effects;
using Xamarin.Forms.Material.Android;

[assembly: Xamarin.Forms.ExportEffect(typeof(DalleVik.Droid.Effects.MaterialThemeLowerCaseButtonTextEffect), "MaterialThemeLowerCaseButtonTextEffect")]

namespace DalleVik.Droid.Effects
{
    public class MaterialThemeLowerCaseButtonTextEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            if(Control is MaterialButtonRenderer renderer)
            {
                renderer.SetAllCaps(false);
            }
        }

        protected override void OnDetached()
        {
        }
    }
}
