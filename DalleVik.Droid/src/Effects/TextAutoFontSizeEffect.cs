/*
 * Makes a TextView shrink its text to fit its bounds using Android's uniform auto-size. The
 * minimum size comes from the shared effect's MinimumFontSize, or 1 if none is found. For elements
 * with a FontSize, the range runs from that minimum up to the element's font size, in steps of 1
 * dip. Other elements get a single line with the default auto-size settings. On detach, the text
 * size is restored to the stored font size.
 */
using System.Linq;
using Android.OS;
using Android.Util;
using Android.Widget;
using DalleVik.Droid.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AndroidX.Core.Widget;

[assembly: Xamarin.Forms.ExportEffect(typeof(DalleVik.Droid.Effects.TextAutoFontSizeEffect), "TextAutoFontSizeEffect")]

namespace DalleVik.Droid.Effects
{
    public class TextAutoFontSizeEffect : PlatformEffect
    {
        /// <summary>
        /// This is stored so OnDetached can restore it. It holds the FontSize truncated to a whole
        /// number.
        /// </summary>
        private double originalFontSize;
        private int minimumFontSize = 1;
        
        protected override void OnAttached()
        {
            if (Element is VisualElement visualElement && visualElement.Effects != null)
            {
                var effect = visualElement.Effects.OfType<DalleVik.Portable.Effects.TextAutoFontSizeEffect>().FirstOrDefault();
                if (effect != null)
                {
                    minimumFontSize = effect.MinimumFontSize;
                }
            }
            if (Control is TextView textView)
            {
                if (Element is IFontElement fontElement)
                {
                    // The fractional part is dropped, so a FontSize of 14.7 gives an auto-size
                    // range of 1 to 14 dip with the default minimum.
                    originalFontSize = (int)fontElement.FontSize;

                    // Android 8.0 (API 26) and later use the platform method, and older versions
                    // go through the AndroidX compatibility helper with the same arguments.
                    if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.O)
                    {
                        textView.SetAutoSizeTextTypeUniformWithConfiguration(
                            (int)minimumFontSize,
                            (int)originalFontSize,
                            1, (int)ComplexUnitType.Dip);
                    }
                    else
                    {
                        TextViewCompat.SetAutoSizeTextTypeUniformWithConfiguration(
                            textView,
                            (int)minimumFontSize,
                            (int)originalFontSize,
                            1, (int)ComplexUnitType.Dip);
                    }
                }
                else
                {
                    // Without a font size to cap the range, the text is limited to one line so
                    // auto-size shrinks it horizontally with the library's default bounds.
                    textView.SetMaxLines(1);
                    TextViewCompat.SetAutoSizeTextTypeWithDefaults(textView, TextViewCompat.AutoSizeTextTypeUniform);
                }
            }
        }

        protected override void OnDetached()
        {
            if (Control is TextView textView && Element is IFontElement)
            {
                textView.SetTextSize(ComplexUnitType.Dip, (float)originalFontSize);
            }
        }
    }
}
