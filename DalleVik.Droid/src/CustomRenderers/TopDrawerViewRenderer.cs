/*
 * Draws the top drawer grid with a raised, clipped outline: for each new element it sets a
 * density-based outline provider, clips children and the view to that outline, and adds 2.5 dp of
 * elevation, 7.5 px at density 3.
 */
using Android.Content;
using Android.Content.Res;
using Android.Views;
using DalleVik.Droid.CustomRenderers;
using DalleVik.Portable;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Models;
using DalleVik.Portable.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TopDrawerView), typeof(TopDrawerViewRenderer))]

namespace DalleVik.Droid.CustomRenderers
{
    public class TopDrawerViewRenderer : VisualElementRenderer<Grid>
    {
        public TopDrawerViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Grid> e)
        {
            base.OnElementChanged(e);

            // Nothing is changed when the element is cleared.
            if (e.NewElement != null)
            {
                OutlineProvider = new TopDrawerViewOutlineProvider(Context.Resources.DisplayMetrics.Density);
                SetClipChildren(true);
                ClipToOutline = true;
                Elevation = 2.5f * Context.Resources.DisplayMetrics.Density;
            }
        }
    }
}
