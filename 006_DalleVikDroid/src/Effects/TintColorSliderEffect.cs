using Android.Graphics;
using Android.Widget;
using DalleVik.Droid.Effects;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportEffect(typeof(DalleVik.Droid.Effects.TintColorSliderEffect), "TintColorSliderEffect")]

namespace DalleVik.Droid.Effects
{
    public partial class TintColorSliderEffect : PlatformEffect
    {
        /// <summary>
        /// On detach the control is left exactly as it is.
        /// </summary>
        protected override void OnDetached()
        {
        }
    }
}
