using System;
using System.Linq.Expressions;

namespace DalleVik.Portable.Models
{
    public static class PropertySupport
    {
        /// <summary>
        /// The name of the property that the lambda reads, e.g. () => MessageId gives "MessageId".
        /// </summary>
        public static string ExtractPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            return ((MemberExpression)propertyExpression.Body).Member.Name;
        }
    }
}
