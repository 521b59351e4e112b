/*
 * Reads EnumMember and Display attributes from an enum value's field by reflection, and falls back
 * to the value's name.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace DalleVik.Portable.Models
{
    /// <summary>Enum names as the API (EnumMember) and the screen (Display) spell them.</summary>
    public static class EnumExtensions
    {
        public static string GetEnumMemberValue(Enum value) =>
            Member(value)?.GetCustomAttribute<EnumMemberAttribute>()?.Value ?? value.ToString();

        public static string GetDisplayValue(this Enum value) =>
            Member(value)?.GetCustomAttribute<DisplayAttribute>()?.Name ?? value.ToString();

        /// <summary>
        /// Compares with the EnumMember text, falling back to the name, and is case-sensitive
        /// unless the caller passes another comparison.
        /// </summary>
        public static bool IsEqualTo(this string text, Enum value, StringComparison comparison = StringComparison.Ordinal) =>
            string.Equals(text, GetEnumMemberValue(value), comparison);

        /// <summary>
        /// A value that matches no single named member, such as combined flags or an undefined
        /// number, finds no field, so both lookups fall back to ToString.
        /// </summary>
        static MemberInfo Member(Enum value) => value.GetType().GetField(value.ToString());
    }
}
