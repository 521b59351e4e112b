/*
 * Marks properties only, since AttributeUsage restricts it to them. It has no members beyond its
 * empty constructor.
 */
using System;

namespace DalleVik.Portable.Models
{
    [AttributeUsage(AttributeTargets.Property)]
    public class MobileOnlyAttribute : Attribute
    {
        public MobileOnlyAttribute()
        {
        }
    }
}
