/*
 * Drives a rating's visibility: true only when the bound value is an ActivityListItem whose Rating
 * is set, and false for null or any other value.
 */
using System;
using System.Globalization;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class ActivityListItemToRatingIsVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is ActivityListItem item && item.Rating != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
