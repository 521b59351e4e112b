using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    /// <summary>
    /// Typed one-way converter: a value that is not a TValue reaches OnConvert as default(TValue).
    /// </summary>
    public abstract class ValueConverterBase<TValue, TResult> : IValueConverter
    {
        protected abstract TResult OnConvert(TValue value, Type targetType, object parameter, CultureInfo culture);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return OnConvert(value is TValue typed ? typed : default(TValue), targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
