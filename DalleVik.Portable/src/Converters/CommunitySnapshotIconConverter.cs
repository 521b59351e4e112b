/*
 * Gives the icon name for an activity list item's entity type, looked up through the entity type
 * service resolved from AppIoC on each conversion; other values give null.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class CommunitySnapshotIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is ActivityListItem item ? AppIoC.Resolve<IEntityTypeProcessorService>().GetIconName(item.EntityType) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
