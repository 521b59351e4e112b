/*
 * Adds extension methods to Collection<T>. AddRange appends each item of a sequence in order
 * through Add, and RemoveFirst removes the first element that matches a predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace DalleVik.Portable.Extensions
{
    public static class ObservableCollectionExtension
    {
        public static void AddRange<TSource>(this Collection<TSource> source, IEnumerable<TSource> addSource)
        {
            foreach (var item in addSource)
            {
                source.Add(item);
            }
        }

        public static void RemoveFirst<TSource>(this Collection<TSource> source, Func<TSource, bool> predicate)
        {
            // FirstOrDefault stops at the first match, and Remove then deletes the first element
            // equal to that item.
            var item = source.FirstOrDefault(predicate);

            if (item != null)
            {
                source.Remove(item);
            }
        }
    }
}
