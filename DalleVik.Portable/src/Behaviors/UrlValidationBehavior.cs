/*
 * Checks an Entry's text as a URL. When the entry loses focus, the text is trimmed and matched,
 * and it turns red if it fails. While the text is invalid, each text change re-checks it, so the
 * colour resets as soon as the text matches.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace DalleVik.Portable.Behaviors
{
    public class UrlValidationBehavior : Behavior<Entry>
    {
        private const string UrlRegex = @"^(?:http(s)?:\/\/)?[\w.-]+(?:\.[\w\.-]+)+[\w\-\._~:/?#[\]@!\$&'\(\)\*\+,;=.]+$";
        /// <summary>
        /// Starting as true means typing triggers no checks until the first unfocus.
        /// </summary>
        private bool isValid = true;
        
        protected override void OnAttachedTo(Entry bindable)
        {
            bindable.Unfocused += HandleUnfocused;
            bindable.TextChanged += HandleTextChanged;
            base.OnAttachedTo(bindable);
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.Unfocused -= HandleUnfocused;
            bindable.TextChanged -= HandleTextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void HandleUnfocused(object sender, FocusEventArgs e)
        {
            var entry = (Entry)sender;
            entry.Text = entry.Text?.Trim();
            SetValidity(entry);
        }

        private void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            if(!isValid)
            {
                var entry = (Entry)sender;
                SetValidity(entry);
            }
        }

        private void SetValidity(Entry entry)
        {
            try
            {
                // Null text is matched as empty, which fails because the pattern needs a dotted
                // host plus at least one more character. A match taking longer than 200 ms counts
                // as invalid.
                isValid = Regex.IsMatch(entry.Text ?? string.Empty, UrlRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(200));
            }
            catch (RegexMatchTimeoutException)
            {
                isValid = false;
            }
            entry.TextColor = isValid ? Color.Default : Color.Red;
        }
    }
}
