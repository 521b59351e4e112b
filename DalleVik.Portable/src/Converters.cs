/*
 * Two one-way binding converters that turn a collection into a bool, and ConvertBack always
 * throws.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class CollectionHasObjectsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or non-enumerable values give false. Any stops after the first element, and a
            // non-empty string counts as a collection.
            var enumerable = value as IEnumerable;
            return enumerable?.Cast<object>()?.Any() == true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class CollectionNullOrEmptyConverter<TSource> : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be null or an IEnumerable<TSource>, otherwise the cast throws; null
            // or zero items give true.
            var enumerable = (System.Collections.Generic.IEnumerable<TSource>)value;
            return !(enumerable != null && enumerable.Count() > 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
