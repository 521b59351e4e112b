/*
 * Tells whether a sequence is null or holds no element.
 */
using System.Collections.Generic;
using System.Linq;

namespace DalleVik.Portable
{
    public static class Is
    {
        public static bool NullOrEmpty<T>(IEnumerable<T> source) => source == null || !source.Any();
    }
}
