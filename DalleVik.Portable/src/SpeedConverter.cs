/*
 * Binding converter that formats a Speed as a whole number with its unit, lower-cased, and shows
 * DisplayIfNull for null or any non-Speed value.
 */
namespace DalleVik.Portable
{
    #region using

    using System;
    using System.Globalization;
    using DalleVik.Portable.Models;
    using DalleVik.Portable.Models.Units;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    #endregion

    public class SpeedConverter : IValueConverter
    {
        public SpeedConverter()
        {
            // The default placeholder is an empty string; the other constructor lets a binding
            // supply its own text.
            this.DisplayIfNull = string.Empty;
        }

        public SpeedConverter(string displayIfNull)
        {
            this.DisplayIfNull = displayIfNull;
        }

        public string DisplayIfNull { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return this.DisplayIfNull;
            }

            Speed speed;
            // A boxed Speed? is boxed as Speed, so both checks match the same values; any other
            // type shows the placeholder rather than throwing.
            if (value is Speed || value is Speed?)
            {
                speed = (Speed)value;
            }
            else
            {
                return this.DisplayIfNull;
            }

            // F0 rounds to whole units, and ToLower applies to the whole string, the unit text
            // included.
            return (UserUnitsConverter.NumberAndUnits(speed, UserUnits.MphKph, "F0")).ToLower();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
