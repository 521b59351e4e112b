/*
 * Finds the picture for a community item, first unwrapping an ActivityListItem to its model.
 */
using System;
using System.Globalization;
using System.Linq;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class CommunitySnapshotConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var model = (value as ActivityListItem)?.Model ?? value as ModelBase;
            // An event with a cover image uses it, large size first, unless the parameter asks for
            // Snapshot; otherwise the first snapshot with a non-empty URL is loaded from the web,
            // and no such snapshot gives null.
            if (model is Event ev && ev.CoverImage != null && !(parameter is CommunityImageSource source && source == CommunityImageSource.Snapshot))
                return ev.CoverImage.LargeImageSource ?? ev.CoverImage.SmallImageSource;
            var url = (model as IModelWithSnapshot)?.Snapshots?.FirstOrDefault(s => !string.IsNullOrEmpty(s?.Url))?.Url;
            return url == null ? null : ImageSource.FromUri(new Uri(url));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
