/*
 * Applies ExtendedLabel's underline, extra line spacing and maximum row count to the native
 * TextView when the renderer gets its element. A label whose text is null at that time keeps the
 * default look for all three settings. None of them is reapplied when the properties change later.
 */
using Android.Content;
using Android.Graphics;
using DalleVik.Droid.CustomRenderers;
using Xamarin.Forms.Platform.Android;
using ExtendedLabel = DalleVik.Portable.ExtendedLabel;

[assembly: Xamarin.Forms.ExportRenderer(typeof(DalleVik.Portable.ExtendedLabel), typeof(DalleVik.Droid.CustomRenderers.ExtendedLabelRenderer))]

namespace DalleVik.Droid.CustomRenderers
{
    public class ExtendedLabelRenderer : LabelRenderer
    {
        public ExtendedLabelRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Label> e)
        {
            base.OnElementChanged(e);
            ExtendedLabel element = (ExtendedLabel)Element;
            if (element != null)
            {
                if (Element.Text == null)
                {
                    return;
                }

                if (element.IsUnderline)
                {
                    Control.PaintFlags |= PaintFlags.UnderlineText;
                }

                // The value is extra spacing added to each line, scaled by ScaledDensity so it
                // follows the user's font scale. For example, 4 at ScaledDensity 2 adds 8 px, and
                // the multiplier 1 leaves the normal line height as it is.
                if (element.LineSpacing != 0)
                {
                    Control.SetLineSpacing((float)element.LineSpacing * Resources.DisplayMetrics.ScaledDensity, 1);
                }

                // Zero or a negative count leaves the TextView's own line settings untouched.
                if (element.MaximumRowCount > 0)
                {
                    Control.SetSingleLine(false);
                    Control.SetMaxLines(element.MaximumRowCount);
                }
            }
        }
    }
}
