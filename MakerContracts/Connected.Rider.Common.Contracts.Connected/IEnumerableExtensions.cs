using System.Collections;

namespace Connected.Rider.Common.Contracts.Connected
{
    public static class IEnumerableExtensions
    {
        /// <summary>The position of the first item equal to value, or -1.</summary>
        public static int IndexOf(this IEnumerable items, object value)
        {
            var i = 0;
            foreach (var item in items)
            {
                if (Equals(item, value))
                    return i;
                i++;
            }
            return -1;
        }
    }
}
