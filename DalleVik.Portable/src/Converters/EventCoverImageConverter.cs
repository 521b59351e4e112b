using System;
using System.Globalization;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    /// <summary>
    /// An event's cover image in the size the parameter asks for (Largest unless Smallest is given).
    /// </summary>
    public class EventCoverImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var image = (value as Event)?.CoverImage;
            if (image == null)
                return null;
            return parameter is CoverImageSize size && size == CoverImageSize.Smallest
                ? image.SmallImageSource ?? image.LargeImageSource
                : image.LargeImageSource ?? image.SmallImageSource;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
