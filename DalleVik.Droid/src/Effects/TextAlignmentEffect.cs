/*
 * Applies the horizontal alignment stored by the portable TextAlignmentEffect to an Android
 * TextView's gravity. It saves the previous gravity so that OnDetached can put it back. Controls
 * that are not TextViews are left untouched on both attach and detach.
 */
using Android.Text;
using Android.Views;
using Android.Widget;
using DalleVik.Portable.Effects;
using DalleVik.Droid.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using LayoutAlignment = Android.Views.GravityFlags;
using TextAlignment = Xamarin.Forms.TextAlignment;

[assembly: ExportEffect(typeof(DalleVik.Droid.Effects.TextAlignmentEffect), DalleVik.Portable.Effects.TextAlignmentEffect.EffectName)]
namespace DalleVik.Droid.Effects
{
    public class TextAlignmentEffect : PlatformEffect
    {
        /// <summary>
        /// Gravity saved on attach; it is only meaningful after OnAttached found a TextView.
        /// </summary>
        LayoutAlignment oldType;

        protected override void OnAttached()
        {
            if (Control is TextView text)
            {
                oldType = text.Gravity;
                var textAlignment = DalleVik.Portable.Effects.TextAlignmentEffect.GetHorizontalTextAlignment(Element);
                text.Gravity = ConvertToNative(textAlignment);
            }
        }

        protected override void OnDetached()
        {
            if (Control is TextView text)
            {
                text.Gravity = oldType;
            }
        }

        LayoutAlignment ConvertToNative(TextAlignment textAlignment)
        {
            // Every result is vertically centered, and only the horizontal part follows the
            // alignment. End maps to Right, Center maps to CenterHorizontal, and Start or any
            // other value falls to Left.
            switch (textAlignment)
            {
                case TextAlignment.End:
                    return LayoutAlignment.CenterVertical | LayoutAlignment.Right;

                case TextAlignment.Center:
                    return LayoutAlignment.CenterVertical | LayoutAlignment.CenterHorizontal;

                default:
                    return LayoutAlignment.CenterVertical | LayoutAlignment.Left;
            }

        }
    }
}
