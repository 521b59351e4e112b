/*
 * Copies, by reflection, the value of every public property marked with MobileOnlyAttribute from
 * one object onto another of the same runtime type.
 */
using System;
using System.Linq;
using System.Reflection;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public class MobileOnlyPropertyApplier
    {
        public static void ApplyMobileOnlyProperties(object from, object to)
        {
            var type = from.GetType();

            // The runtime types must be equal, so a subclass instance is rejected even though it
            // has the same properties.
            if (to.GetType() != type)
            {
                throw new ArgumentException("Types must match.");
            }

            var properties = type.GetProperties().Where(a => Attribute.IsDefined(a, typeof(MobileOnlyAttribute)));
            foreach (var property in properties)
            {
                property.SetValue(to, property.GetValue(from));
            }
        }
    }
}
