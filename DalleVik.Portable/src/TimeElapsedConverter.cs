/*
 * Formats a time value as relative text for one-way bindings, with an optional prefix. A
 * DateTimeOffset is turned into its UTC DateTime. A DateTime passes through unchanged. Anything
 * else counts as missing and shows the null text.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class TimeElapsedConverter : IValueConverter
    {
        private readonly string prefix;
        private readonly string nullText;

        /// <summary>
        /// Leaves prefix and nullText null, so missing values show the string resource and text
        /// gets no prefix.
        /// </summary>
        public TimeElapsedConverter()
        {
        }

        public TimeElapsedConverter(string prefix, string nullText)
        {
            this.prefix = prefix;
            this.nullText = nullText;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime? time = value is DateTimeOffset offset ? offset.UtcDateTime : value as DateTime?;
            // Null, and any value that is neither a DateTime nor a DateTimeOffset, ends up here.
            if (time == null)
                return nullText ?? StringResources.TimeElapsedConverterLastUpdateUnknown;
            var text = time.Value.ToRelativeDateTime();
            // The prefix is joined with one space; an empty or null prefix leaves the text
            // unchanged.
            return string.IsNullOrEmpty(prefix) ? text : prefix + " " + text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
