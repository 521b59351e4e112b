/*
 * Wraps the icon name that the entity type service gives for an EntityType in a tintable
 * ColorableImageSource; the service is resolved from AppIoC on each call, and non-EntityType
 * values give null.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class EntityTypeToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is EntityType type ? new ColorableImageSource(AppIoC.Resolve<IEntityTypeProcessorService>().GetIconName(type)) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
