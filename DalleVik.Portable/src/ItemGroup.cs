/*
 * Groups model items under a named header with a sort key and optional title color, and
 * ItemGroupComparer orders such groups by that key, ascending or reversed.
 */
namespace DalleVik.Portable
{
    using DalleVik.Portable.Models;
    using System;
    using System.Collections.Generic;
    using Xamarin.Forms;

    public partial class ItemGroup : List<ModelBase>
    {
        /// <summary>
        /// TitleBackgroundColor keeps the default Color struct value here, so callers needing a
        /// header color use the other constructor.
        /// </summary>
        public ItemGroup(string groupName, string sortKey)
        {
            GroupName = groupName;
            SortKey = sortKey;
        }

        public ItemGroup(string groupName, string sortKey, Color titleBackgroundColor)
        {
            GroupName = groupName;
            SortKey = sortKey;
            TitleBackgroundColor = titleBackgroundColor;
        }

        public string GroupName { get; private set; }

        public string SortKey { get; private set; }

        public Color TitleBackgroundColor { get; private set; }

        /// <summary>
        /// A plain string conversion shows the group name, so a null GroupName gives null.
        /// </summary>
        public override string ToString()
        {
            return GroupName;
        }
    }

    /// <summary>
    /// Orders groups by SortKey with culture-sensitive String.Compare; null keys sort first. A null
    /// group throws.
    /// </summary>
    public class ItemGroupComparer : System.Collections.Generic.IComparer<ItemGroup>
    {
        private bool reverse;

        public ItemGroupComparer(bool reverse)
        {
            this.reverse = reverse;
        }

        public int Compare(ItemGroup x, ItemGroup y)
        {
            // Example: keys "a" and "b" give a negative result, which reverse turns positive so
            // "b" sorts first.
            var r = String.Compare(x.SortKey, y.SortKey);
            if (reverse)
            {
                // Negating reverses the order. The magnitude does not matter to sorting.
                return r * -1;
            }
            else
            {
                return r;
            }
        }
    }
}
