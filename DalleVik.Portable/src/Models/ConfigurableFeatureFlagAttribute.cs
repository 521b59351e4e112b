/*
 * Marks a property as a configurable flag, giving it a display name and the app SKUs it belongs
 * to.
 */
using System;

namespace DalleVik.Portable.Models
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigurableFeatureFlagAttribute : Attribute
    {
        /// <summary>
        /// Because of params, SKUs are listed inline, and listing none gives an empty array.
        /// </summary>
        public ConfigurableFeatureFlagAttribute(string displayName, params AppSku[] appSkus)
        {
            DisplayName = displayName;
            AppSkus = appSkus;
        }

        public string DisplayName { get; private set; }
        public AppSku[] AppSkus { get; private set; }
    }
}
