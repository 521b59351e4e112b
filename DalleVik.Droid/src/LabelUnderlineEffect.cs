/*
 * Underlines a Xamarin.Forms Label on Android by setting the underline bit in the native
 * TextView's paint flags when the effect attaches, and clearing it when the effect detaches.
 * Changes to Text or FormattedText run the setter again, so the flag is set afresh after the text
 * is replaced.
 */
using System;
using System.ComponentModel;
using Android.Graphics;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportEffect(typeof(DalleVik.Droid.LabelUnderlineEffect), "LabelUnderlineEffect")]

namespace DalleVik.Droid
{
    public class LabelUnderlineEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            SetUnderline(true);
        }
        protected override void OnDetached()
        {
            SetUnderline(false);
        }

        protected override void OnElementPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnElementPropertyChanged(args);
            if (args.PropertyName == Xamarin.Forms.Label.TextProperty.PropertyName
                || args.PropertyName == Xamarin.Forms.Label.FormattedTextProperty.PropertyName)
            {
                SetUnderline(true);
            }
        }

        /// <summary>
        /// Treats Control as a TextView. OR adds only the underline bit and AND with its complement
        /// removes only that bit, so other paint flags survive. A failed cast or any other
        /// exception is written to the console instead of being thrown.
        /// </summary>
        private void SetUnderline(bool underlined)
        {
            try
            {
                var label = (Android.Widget.TextView)Control;
                if (underlined)
                    label.PaintFlags |= PaintFlags.UnderlineText;
                else
                    label.PaintFlags &= ~PaintFlags.UnderlineText;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Cannot underline Label. Error: " + ex.Message);
            }
        }
    }
}
