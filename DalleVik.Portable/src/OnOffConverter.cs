/*
 * Xamarin.Forms converter that shows a boolean as the localized on or off text from
 * StringResources.
 */
namespace DalleVik.Portable
{
    #region using

    using System;
    using System.Globalization;
    using Xamarin.Forms;

    #endregion

    public class OnOffConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // A boxed bool? that has a value also matches here, because a boxed nullable is boxed
            // as its underlying bool; a null one was already turned into empty text above.
            if (value is bool)
            {
                return (bool)value ? StringResources.OnText : StringResources.OffText;
            }

            // Non-boolean values show nothing
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
