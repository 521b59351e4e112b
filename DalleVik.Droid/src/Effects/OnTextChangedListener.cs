/*
 * Text watcher that puts the clear icon on its EditText when a change inserts characters and
 * removes the icon when a change inserts none.
 */
using Android.Text;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System;

namespace DalleVik.Droid.Effects
{
    public class OnTextChangedListener : Java.Lang.Object, ITextWatcher
    {
        EditText editText;

        public OnTextChangedListener(EditText editText)
        {
            this.editText = editText;
        }

        public void AfterTextChanged(IEditable s)
        {
        }

        public void BeforeTextChanged(ICharSequence s, int start, int count, int after)
        {
        }

        public void OnTextChanged(ICharSequence s, int start, int before, int count)
        {
            // count is the number of characters this change inserted, so any pure deletion hides
            // the icon; deleting one letter from "abc" hides it even though "ab" is left.
            if (count == 0)
                editText.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, 0, 0);
            else
            {
                editText.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Drawable.icon_remove_white_small, 0);
                // Each inserting change sets a new OnDrawableTouchListener, replacing the previous
                // one, so a tap on the icon clears the field.
                editText.SetOnTouchListener(new OnDrawableTouchListener());
            }
        }
    }
}
