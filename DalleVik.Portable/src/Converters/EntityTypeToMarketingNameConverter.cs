/*
 * Gives the marketing name for an EntityType from the entity type service, lower-cased in the
 * binding's culture when UseLowerCase is set.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class EntityTypeToMarketingNameConverter : IValueConverter
    {
        public bool UseLowerCase { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-EntityType value gives an empty string; a null name from the service stays
            // null through the null-conditional call.
            var name = value is EntityType type ? AppIoC.Resolve<IEntityTypeProcessorService>().GetMarketingName(type) : string.Empty;
            return UseLowerCase ? name?.ToLower(culture) : name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
