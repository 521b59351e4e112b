/*
 * Builds one TextCell for each public property of T, skipping Guid properties. Each cell's text is
 * the property name and its detail is bound to that property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TinyIoC;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public static class TypeToUI
    {
        public static List<TextCell> GetListTextCell<T>(string bindingPrefix)
        {
            List<TextCell> props = new List<TextCell>();
            var properties = typeof(T).GetProperties().Where(prop => prop.PropertyType != typeof(System.Guid));

            foreach (var prop in properties)
            {
                TextCell text = new TextCell{
                    Text = prop.Name
                };

                // The binding path is bindingPrefix followed by the property name, so a prefix of
                // "Item." and a property named Speed bind to "Item.Speed".
                text.SetBinding(TextCell.DetailProperty, bindingPrefix + prop.Name);

                props.Add(text);
            }

            return props;
        }
    }
}
