/*
 * Applies the editor-style background and top gravity to an entry's native EditText. It also keeps
 * the typeface italic while the field is empty and normal once it has text. The attach step sets
 * the initial state, and OnElementPropertyChanged re-checks the text after every property change
 * on the element, not just Text.
 */
using Android.Graphics;
using Android.Widget;
using DalleVik.Droid.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Material.Android;

[assembly: Xamarin.Forms.ExportEffect(typeof(DalleVik.Droid.Effects.EntryBorderAndPlaceholderStyleEffect), "EntryBorderAndPlaceholderStyleEffect")]

namespace DalleVik.Droid.Effects
{
    public class EntryBorderAndPlaceholderStyleEffect : PlatformEffect
    {      
        protected override void OnAttached()
        {
            if (Control is EditText edit)
            {
                if (string.IsNullOrEmpty(edit.Text))
                {
                    // SetTypeface with a null family uses the platform default font in the given
                    // style, replacing any custom font.
                    edit.SetTypeface(null, TypefaceStyle.Italic);
                }

                edit.Gravity = Android.Views.GravityFlags.Top;
                edit.SetBackgroundResource(Resource.Drawable.CleanEditorBackgroundDrawable);
            }            
        }

        protected override void OnDetached()
        {
        }

        protected override void OnElementPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            EditText edit = Control as EditText;
            if (edit == null)
            {
                return;
            }
            // The native text is checked rather than the element's property, so the style follows
            // what the EditText currently shows.
            if (string.IsNullOrEmpty(edit.Text))
            {
                edit.SetTypeface(null, TypefaceStyle.Italic);
            }
            else
            {
                edit.SetTypeface(null, TypefaceStyle.Normal);
            }         
        }
    }
}
