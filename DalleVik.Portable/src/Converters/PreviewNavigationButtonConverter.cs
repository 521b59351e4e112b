/*
 * Picks the caption of a preview page's next button from the kind of activity item shown.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class PreviewNavigationButtonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An item wrapping an event gets "Continue". Every other model, a non-item or null
            // gets the post-to-community text.
            return (value as ActivityListItem)?.Model is Event ? StringResources.ContinueText : StringResources.PostToCommunity;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
