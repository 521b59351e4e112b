/*
 * A one-way binding converter that formats a DateTime with a fixed pattern and an optional prefix,
 * showing nothing for non-dates and for default(DateTime).
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class DateTimeStringConverter : IValueConverter
    {
        private static string defaultDateFormat = "MMMM d yyyy";
        private static string defaultDateValue = "January 1 0001";
        private string format;
        private string prefix;

        public DateTimeStringConverter(string format = "MMMM d yyyy", string prefix = "")
        {
            this.format = format;
            this.prefix = prefix;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and non-DateTime values give an empty string instead of throwing.
            if (value == null || !(value is DateTime))
            {
                return string.Empty;
            }

            var dateTimeValue = (DateTime)value;
            // Treats default(DateTime) as no value by comparing formatted text. The match depends
            // on the invariant culture naming the month "January".
            if (dateTimeValue.ToString(defaultDateFormat, CultureInfo.InvariantCulture) == defaultDateValue)
            {
                return string.Empty;
            }

            // A whitespace-only prefix is ignored, so no leading space is added.
            if (!string.IsNullOrWhiteSpace(prefix))
            {
                return string.Format("{0} {1}", prefix, dateTimeValue.ToString(format));
            }

            // Formatting uses the current thread culture, not the culture argument. The default
            // pattern prints the full month name, the day without a leading zero and a four-digit
            // year.
            return dateTimeValue.ToString(format);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();    
        }
    }
}
