/*
 * Wraps a delegate as a one-way converter. Convert casts the bound value to TSource and returns
 * the delegate's result. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class SourceToTargetTypeConverter<TSource, TTarget> : IValueConverter
    {
        System.Func<TSource, TTarget> conversion;

        public SourceToTargetTypeConverter(System.Func<TSource, TTarget> conversion)
        {
            this.conversion = conversion;
        }

        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // A value of another type throws on the cast. So does null when TSource is a value
            // type.
            return conversion((TSource)value);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
