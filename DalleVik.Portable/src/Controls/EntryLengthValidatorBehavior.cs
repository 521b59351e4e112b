/*
 * Keeps an attached Entry's text from growing longer than MaxLength by putting back the previous
 * text whenever a change exceeds the limit.
 */
using System;
using Splat;
using Xamarin.Forms;
using ISplatLogger = Splat.IEnableLogger;

namespace DalleVik.Portable.Controls
{
    public class EntryLengthValidatorBehavior : Behavior<Entry>, ISplatLogger
    {
        private int maxLength;

        public EntryLengthValidatorBehavior()
        {
            // Without an argument the limit is one character.
            MaxLength = 1;
        }

        public EntryLengthValidatorBehavior(int maxLength)
        {
            MaxLength = maxLength;
        }

        public int MaxLength
        {
            get => maxLength;
            set
            {
                if (maxLength == value)
                {
                    return;
                }

                maxLength = value;
                OnPropertyChanged();
            }
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += EntryTextChangedHandler;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= EntryTextChangedHandler;
        }

        private void EntryTextChangedHandler(object sender, TextChangedEventArgs e)
        {
            try
            {
                // For example, with MaxLength 3, typing a fourth character restores the
                // three-character old text.
                if (sender is Entry entry &&
                    e != null &&
                    entry.Text.Length > MaxLength)
                {
                    // The handler is detached while OldTextValue is restored, so the reset does
                    // not re-enter it, and is reattached right after.
                    entry.TextChanged -= EntryTextChangedHandler;
                    entry.Text = e.OldTextValue;
                    entry.TextChanged += EntryTextChangedHandler;
                }
            }
            catch (Exception exc)
            {
                // Any exception in the check or reset is logged as a warning and not rethrown, so
                // the entry keeps whatever text it holds.
                this.Log().Warn(exc, "Failed to handle entry text changed.");
            }
        }
    }
}
