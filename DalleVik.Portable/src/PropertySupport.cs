/*
 * Reads a property's name off a lambda such as () => Name; the lambda's body must be a member
 * access, or the cast throws.
 */
using System;
using System.Linq.Expressions;

namespace DalleVik.Portable
{
    public static class PropertySupport
    {
        public static string ExtractPropertyName<T>(Expression<Func<T>> propertyExpression) => ((MemberExpression)propertyExpression.Body).Member.Name;
    }
}
