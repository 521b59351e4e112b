/*
 * Attribute that carries a display Name and is allowed once per field, method, parameter or
 * property.
 */
using System;
using static DalleVik.Portable.StringResources;

namespace DalleVik.Portable
{
    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Method | System.AttributeTargets.Parameter | System.AttributeTargets.Property, AllowMultiple = false)]
    public sealed class DisplayAttribute : System.Attribute
    {
        public string Name
        { get; set; }
    }
}
