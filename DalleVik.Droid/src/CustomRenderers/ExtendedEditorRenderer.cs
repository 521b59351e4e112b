/*
 * Styles the native editor behind ExtendedEditor using the border, corner, focus and suggestion
 * settings that ExtendedEditor exposes. It runs when the renderer gets an element, and it builds
 * the background from the element's values at that moment. The styling is not reapplied when those
 * properties change later.
 */
using Android.Content;
using Android.Graphics.Drawables;
using DalleVik.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ExtendedEditor = DalleVik.Portable.ExtendedEditor;

[assembly: Xamarin.Forms.ExportRenderer(typeof(DalleVik.Portable.ExtendedEditor), typeof(DalleVik.Droid.CustomRenderers.ExtendedEditorRenderer))]

namespace DalleVik.Droid.CustomRenderers
{
    public class ExtendedEditorRenderer : EditorRenderer
    {
        public ExtendedEditorRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            ExtendedEditor view = (ExtendedEditor)Element;
            if (Control != null && view != null)
            {
                // A positive border width gives a rounded stroke. Zero or a negative width gives a
                // transparent background with no border.
                if (view.BorderWidth > 0)
                {
                    GradientDrawable gd = new GradientDrawable();
                    // Sizes are in device-independent units and are scaled to pixels. For example,
                    // a corner radius of 4 at density 2 becomes 8 px.
                    gd.SetCornerRadius(view.CornerRadius * Resources.DisplayMetrics.Density);
                    gd.SetStroke((int)(view.BorderWidth * Resources.DisplayMetrics.Density), view.BorderColor.ToAndroid());
                    Control.Background = gd;
                }
                else
                {
                    Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
                }

                if (view.FocusEndText)
                {
                    // The focus request is posted to the main thread to run later. The caret is
                    // moved to the end right away, so the cursor is already past the last
                    // character when focus arrives.
                    Device.BeginInvokeOnMainThread(() => { view.Focus(); });
                    Control.SetSelection(Control.Text.Length);
                }

                // The flag is OR-ed in, so the existing input type bits stay and only suggestions
                // are turned off.
                Control.InputType |= Android.Text.InputTypes.TextFlagNoSuggestions;
            }
        }
    }
}
