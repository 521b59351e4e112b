/*
 * Builds a rating label from the entity type's marketing name, a space, then the
 * ExploreFilterDisplayRating text; the service is resolved from AppIoC on each call, and
 * non-EntityType values give null.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class EntityTypeToRatingTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is EntityType type ? $"{AppIoC.Resolve<IEntityTypeProcessorService>().GetMarketingName(type)} {StringResources.ExploreFilterDisplayRating}" : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
