// Stand-in for XLabs.Core's enumerable extensions: ForEach that hands the sequence back.
using System;
using System.Collections.Generic;

namespace XLabs
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            foreach (var item in enumerable)
            {
                action(item);
            }

            return enumerable;
        }
    }
}
