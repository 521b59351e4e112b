/*
 * Builds the label for an Explore distance filter from a tuple of one or two distances plus a
 * trailing metric flag. The flag only picks the unit text, and the numbers are printed as given,
 * without any miles-to-kilometres conversion.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class ExploreFilterMilesToKilometersLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unit comes from the tuple's last element, which is the bool in both shapes. When
            // the value is not a tuple, the null-conditional skips the indexer and the mile
            // abbreviation is used.
            var unit = " " + ((value as ITuple)?[(value as ITuple).Length - 1] is true ? StringResources.UnitsKilometerAbbreviation : StringResources.UnitsMileAbbreviation);
            switch (value)
            {
                // Rounds with "F0": (10.4, 50.6, true) gives "10 - 51" followed by a space and the
                // kilometre abbreviation.
                case ValueTuple<double, double, bool> range: return $"{range.Item1.ToString("F0", culture)} - {range.Item2.ToString("F0", culture)}{unit}";
                case ValueTuple<double, bool> min: return min.Item1.ToString("F0", culture) + unit;
                // Null or any other shape yields an empty label.
                default: return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
