/*
 * Forces upper-case entry on an Android EditText. Attaching saves the current input type and
 * filters, asks the keyboard for capitals and appends an all-caps filter; detaching restores the
 * saved values.
 */
using Android.Text;
using Android.Text.Method;
using Android.Widget;
using System.Linq;
using System.Collections.Generic;

[assembly: Xamarin.Forms.ExportEffect(typeof(DalleVik.Droid.EntryCapitalizeEffect), "EntryCapitalizeEffect")]

namespace DalleVik.Droid
{
    public class EntryCapitalizeEffect : Xamarin.Forms.Platform.Android.PlatformEffect
    {
        protected override void OnAttached()
        {
            var editText = Control as EditText;
            if (editText != null)
            {
                // The saved copies let OnDetached undo both changes. Controls that are not an
                // EditText are left untouched.
                this.oldType = editText.InputType;
                this.oldFilters = editText.GetFilters().ToArray();
                editText.SetRawInputType(InputTypes.ClassText | InputTypes.TextFlagCapCharacters); // this asks the keyboard for capital characters

                // The existing filters are kept and the caps filter is added last, so the earlier
                // filters still run first.
                List<IInputFilter> filters = this.oldFilters.ToList();
                filters.Add(new InputFilterAllCaps()); // this converts all text to caps
                editText.SetFilters(filters.ToArray());
            }
        }

        protected override void OnDetached()
        {
            var editText = Control as EditText;
            if (editText != null)
            {
                editText.SetRawInputType(this.oldType);
                editText.SetFilters(this.oldFilters);
            }
        }
        private InputTypes oldType;
        private IInputFilter[] oldFilters;
    }
}
