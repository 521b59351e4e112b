/*
 * Bolds the first case-insensitive match of one attached string inside another on a Label. A
 * change to either attached property reruns OnChanged, which reads both current values and
 * rebuilds the label's text.
 */
using System;
using Xamarin.Forms;

namespace DalleVik.Portable.Behaviors
{
    /// <summary>
    /// Attached to a Label: shows FullText with the first occurrence of HighlightedText in bold.
    /// </summary>
    public static class TextHighlightBehavior
    {
        public static readonly BindableProperty HighlightedTextProperty =
            BindableProperty.CreateAttached("HighlightedText", typeof(string), typeof(TextHighlightBehavior), null, propertyChanged: OnChanged);

        public static readonly BindableProperty FullTextProperty =
            BindableProperty.CreateAttached("FullText", typeof(string), typeof(TextHighlightBehavior), null, propertyChanged: OnChanged);

        public static string GetHighlightedText(BindableObject view) => (string)view.GetValue(HighlightedTextProperty);

        public static void SetHighlightedText(BindableObject view, string value) => view.SetValue(HighlightedTextProperty, value);

        public static string GetFullText(BindableObject view) => (string)view.GetValue(FullTextProperty);

        public static void SetFullText(BindableObject view, string value) => view.SetValue(FullTextProperty, value);

        private static void OnChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is Label label))
                return;
            var text = GetFullText(label) ?? string.Empty;
            var highlight = GetHighlightedText(label);
            // An ordinal, case-insensitive search; a null or empty highlight counts as no match.
            var index = string.IsNullOrEmpty(highlight) ? -1 : text.IndexOf(highlight, StringComparison.OrdinalIgnoreCase);
            if (index < 0)
            {
                // With no match the plain text is shown and any earlier bold spans are dropped.
                label.FormattedText = null;
                label.Text = text;
                return;
            }
            // Example: FullText "Main Street" with highlight "street" has index 5, giving the
            // spans "Main ", bold "Street" (cased as in FullText) and "".
            var formatted = new FormattedString();
            formatted.Spans.Add(new Span { Text = text.Substring(0, index) });
            formatted.Spans.Add(new Span { Text = text.Substring(index, highlight.Length), FontAttributes = FontAttributes.Bold });
            formatted.Spans.Add(new Span { Text = text.Substring(index + highlight.Length) });
            label.FormattedText = formatted;
        }
    }
}
