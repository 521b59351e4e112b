/*
 * Filters an Editor's text on each change by deleting the substrings that match AllowedRegex, and
 * treats a typed trailing newline as a request to leave the editor. The shouldUnfocus field
 * carries that request across TextChanged calls, because each assignment to editor.Text can raise
 * the event again. The flag is cleared only after the editor has been unfocused and emptied.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace DalleVik.Portable.Behaviors
{
    public class EditorCharacterFilterBehavior : BehaviorBase<Editor>
    {
        bool shouldUnfocus;

        /// <summary>
        /// The default pattern matches runs of characters other than letters, digits, space and
        /// ":.,?!". What matches is removed, not kept.
        /// </summary>
        public static readonly BindableProperty AllowedRegexProperty =
            BindableProperty.Create(nameof(AllowedRegex), typeof(string), typeof(EditorCharacterFilterBehavior), @"[^0-9a-zA-Z:.,?! ]+");

        public string AllowedRegex
        {
            get { return (string)GetValue(AllowedRegexProperty); }
            set { SetValue(AllowedRegexProperty, value); }
        }

        protected override void OnAttachedTo(Editor entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Editor entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            // Null, empty or whitespace-only text is left as it is.
            if (!String.IsNullOrWhiteSpace(args.NewTextValue))
            {
                if (sender is Editor editor)
                {
                    // The text counts as valid when nothing matches, or when it is longer than
                    // MaxLength.
                    bool isValid = !Regex.IsMatch(args.NewTextValue, AllowedRegex) || args.NewTextValue.Length > editor.MaxLength;
                    var newText = args.NewTextValue;
                    if (!shouldUnfocus)
                    {
                        // A newline at the very end switches this call and later ones into the
                        // unfocus path.
                        shouldUnfocus = args.NewTextValue.Last() == '\n';
                        if (shouldUnfocus)
                        {
                            // Drops the last two characters. For "ok\n" (length 3) newText is "o",
                            // and for "a\n" it is empty.
                            newText = args.NewTextValue.Remove(args.NewTextValue.Length - 2);
                            // On this path, valid means nothing but whitespace is left after the
                            // cut.
                            isValid = String.IsNullOrWhiteSpace(newText);
                        }
                    }

                    if (!isValid && !shouldUnfocus)
                    {
                        // Deletes every match. With the default pattern, "hi#" becomes "hi".
                        editor.Text = Regex.Replace(newText, AllowedRegex, string.Empty);
                    }
                    else
                    {
                        editor.Text = newText;
                    }

                    // Leaves the editor and empties it, then clears the flag so the next trailing
                    // newline is detected again.
                    if (isValid && shouldUnfocus)
                    {
                        editor.Unfocus();
                        editor.Text = string.Empty;
                        shouldUnfocus = false;
                    }
                }
            }
        }
    }
}
