using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class SourceToTargetTypeConverter<TSource, TTarget> : IValueConverter
    {
        private readonly Func<TSource, TTarget> convert;

        public SourceToTargetTypeConverter(Func<TSource, TTarget> convert)
        {
            this.convert = convert;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => convert(value is TSource source ? source : default);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
