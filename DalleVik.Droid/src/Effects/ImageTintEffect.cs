/*
 * Tints an image's native ImageView with the colour set on the matching shared ImageTintEffect
 * attached to the same element. The tint is applied once, on attach, and is not removed on detach.
 */
using System;
using System.Linq;
using Android.Widget;
using DalleVik.Droid.Effects;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Android.Graphics;

[assembly: Xamarin.Forms.ExportEffect(typeof(DalleVik.Droid.Effects.ImageTintEffect), "ImageTintEffect")]

namespace DalleVik.Droid.Effects
{
    public class ImageTintEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                // The colour comes from the shared effect instance in Element.Effects, because
                // this platform effect has no value of its own.
                DalleVik.Portable.Effects.ImageTintEffect effect = (DalleVik.Portable.Effects.ImageTintEffect)Element.Effects.
                    FirstOrDefault(e => e is DalleVik.Portable.Effects.ImageTintEffect);
                if (effect != null && Control is ImageView imageView)
                {
                    // SrcIn keeps each pixel's alpha but replaces its colour, so every visible
                    // pixel of the image takes the tint colour.
                    var filter = new PorterDuffColorFilter(effect.TintColor.ToAndroid(), PorterDuff.Mode.SrcIn);
                    imageView.SetColorFilter(filter);
                }

            }
            catch (Exception)
            {
            }
        }

        protected override void OnDetached()
        {
        }
    }
}
