/*
 * Renders SideImageToggleButtonSecondary with the Material button renderer. Each time its drawable
 * state changes, such as on press or toggle, it fixes the native width at its current value.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Material.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(DalleVik.Portable.Controls.Buttons.SideImageToggleButtonSecondary), typeof(DalleVik.Droid.CustomRenderers.SideImageToggleButtonSecondaryRenderer))]

namespace DalleVik.Droid.CustomRenderers
{
    public class SideImageToggleButtonSecondaryRenderer : MaterialButtonRenderer
    {
        public SideImageToggleButtonSecondaryRenderer(Context context) : base(context)
        {
        }

        public SideImageToggleButtonSecondaryRenderer(Context context, BindableObject element) : base(context, element)
        {
        }

        protected override void DrawableStateChanged()
        {
            base.DrawableStateChanged();

            if (Control != null)
            {
                // TextView.SetWidth sets both the minimum and maximum width, so passing the
                // current width pins the button at its present size.
                Control.SetWidth(Control.Width);
            }
        }
    }
}
