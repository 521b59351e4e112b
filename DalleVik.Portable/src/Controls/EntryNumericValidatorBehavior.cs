/*
 * Rejects Entry text that does not parse as an int by putting back the prior text, or clearing the
 * field when there was none.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class EntryNumericValidatorBehavior : Behavior<Entry>
    {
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
            var entry = (Entry)sender;
            // Empty or whitespace text is allowed so the field can be cleared; typing "12a" after
            // "12" rolls the text back to "12".
            if (!string.IsNullOrWhiteSpace(entry.Text) && !IsNumeric(entry.Text))
            {
                // Unsubscribed during the reset so that setting Text does not run this handler
                // again.
                entry.TextChanged -= EntryTextChangedHandler;

                if (e.OldTextValue != null)
                {
                    entry.Text = e.OldTextValue;
                }
                else
                {
                    entry.Text = string.Empty;
                }

                entry.TextChanged += EntryTextChangedHandler;
            }
        }

        private bool IsNumeric(string inputText)
        {
            // With default int.TryParse rules, a leading sign is accepted, while decimals and
            // values beyond the int range fail.
            return int.TryParse(inputText, out _);
        }
    }
}
