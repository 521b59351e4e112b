/*
 * Shows an enum member's LocalizedDisplayAttribute.DisplayValue and parses a string back into T. A
 * member without that attribute converts to null.
 */
using DalleVik.Portable.I18n;
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class LocalizedEnumConverter<T>: IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter,
               CultureInfo culture)
            {
                // Finds the enum member by the name ToString returns, so the value must match a
                // single named member.
                var fi = value.GetType().GetField(value.ToString());
                var attributes = fi.GetCustomAttributes(
                    typeof(LocalizedDisplayAttribute), false);
                if (attributes.Any())
                {
                    return (attributes.First() as LocalizedDisplayAttribute).DisplayValue;
                }
                return null;
            }

            public object ConvertBack(object value, Type targetType,
                                      object parameter, CultureInfo culture)
            {
                // Enum.Parse accepts the member name or its numeric string.
                return Enum.Parse(typeof(T), value.ToString());
            }
        
    }
}
