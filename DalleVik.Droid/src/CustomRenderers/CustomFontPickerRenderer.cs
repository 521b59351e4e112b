/*
 * Removes the native background drawable of every Xamarin.Forms Picker on Android so the picker
 * shows no underline or default frame. The background is cleared only on the first attach, when
 * there was no previous element.
 */
using Android.Content;

using Android.Graphics.Drawables;
using DalleVik.Droid.CustomRenderers;
using DalleVik.Portable;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Picker), typeof(DalleVik.Droid.CustomRenderers.CustomFontPickerRenderer))]

namespace DalleVik.Droid.CustomRenderers
{
    /// <summary>
    /// Registered through ExportRenderer for the base Picker type, so it replaces the default
    /// renderer for all pickers in the app.
    /// </summary>
    public class CustomFontPickerRenderer : PickerRenderer
    {
        public CustomFontPickerRenderer(Context context) : base(context) { }

        
        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement == null)
            {
                Control.Background = null;
                return;
            }
          
        }


    }
}
