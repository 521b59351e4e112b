/*
 * Styles an editor's native EditText with top-aligned text and a drawable background resource. If
 * the editor is empty when the effect attaches, the text is italic. This check runs only on
 * attach, so the style does not switch to normal once text is typed.
 */
using Android.Widget;
using DalleVik.Droid.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportEffect(typeof(DalleVik.Droid.Effects.EditorStyleEffect), "EditorStyleEffect")]

namespace DalleVik.Droid.Effects
{
    public class EditorStyleEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            if (Control is EditText edit)
            {
                if (string.IsNullOrEmpty(edit.Text))
                {
                    // A null typeface with a style selects the platform default family in that
                    // style, so any custom font is replaced.
                    edit.SetTypeface(null, Android.Graphics.TypefaceStyle.Italic);
                }

                edit.Gravity = Android.Views.GravityFlags.Top;
                edit.SetBackgroundResource(Resource.Drawable.CleanEditorBackgroundDrawable);
            }
        }

        protected override void OnDetached()
        {
        }
    }
}
