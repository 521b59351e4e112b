/*
 * Compares ModelBase objects, and sequences of them, by identity and last-modified date.
 */
using DalleVik.Portable.Models;
using System.Collections.Generic;
using System.Linq;

namespace DalleVik.Portable.Extensions
{
    public static class Are
    {
        /// <summary>
        /// Two nulls are equal. Otherwise both must share a Guid and have the same
        /// LastModifiedDate.
        /// </summary>
        public static bool Equal(this ModelBase obj0, ModelBase obj1)
        {
            if (obj0 == null)
                return obj1 == null;

            if (obj1 == null)
                return false;

            if (obj0.Guid != obj1.Guid)
                return false;

            return obj0.LastModifiedDate.Equals(obj1.LastModifiedDate);
        }

        /// <summary>
        /// Null and empty sequences count as equal to each other. Otherwise the lengths must match,
        /// and items are paired by position with only their LastModifiedDate values compared.
        /// </summary>
        public static bool Equal<T>(this IEnumerable<T> source0, IEnumerable<T> source1) where T : ModelBase
        {
            if (Is.NullOrEmpty(source0))
                return Is.NullOrEmpty(source1);

            if (Is.NullOrEmpty(source1))
                return false;

            if (source0.Count() != source1.Count())
                return false;

            bool bRetVal = true;
            for (int index = 0; index < source0.Count(); index++)
            {
                bRetVal = bRetVal
                    && source0.ElementAt(index).LastModifiedDate == source1.ElementAt(index).LastModifiedDate;
            }

            return bRetVal;
        }
        
    }
}
