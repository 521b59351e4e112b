using System;

namespace DalleVik.Portable.I18n
{
    /// <summary>The display text of an enum member: the StringResources text for its key, or the key itself.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class LocalizedDisplayAttribute : Attribute
    {
        private readonly string key;

        public LocalizedDisplayAttribute(string key) => this.key = key;

        public string DisplayValue => StringResources.ResourceManager.GetString(key, AppConfig.DeviceCultureInfo) ?? key;
    }
}
