using System;
using System.Globalization;
using System.Linq;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    /// <summary>
    /// Overlay name of the entity type of a share's first item (null for an empty share).
    /// </summary>
    public class ShareToOverlayNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var item = (value as Share)?.Items?.FirstOrDefault();
            return item == null ? null : AppIoC.Resolve<IEntityTypeProcessorService>().GetOverlayName(item.Type);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
