/*
 * Turns a set of entity types into explore-search query arguments; it has no display text of its
 * own, so its label is always empty.
 */
using System.Collections.Generic;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Models.Community.Filters
{
    public class ContentTypeFilter : IExploreFilter
    {
        public bool IsEnabled { get; set; } = true;

        public ContentTypeFilter()
        {
        }

        public ContentTypeFilter(IEnumerable<EntityType> types)
        {
            ContentTypes = types;
        }

        public ContentTypeFilter(params EntityType[] types) : this((IEnumerable<EntityType>)types)
        {
        }

        /// <summary>
        /// When this is null, GetQueryString adds nothing, and the filter contributes no arguments.
        /// </summary>
        public IEnumerable<EntityType> ContentTypes { get; set; }

        public string GetDisplayText()
        {
            return string.Empty;
        }

        public QueryStringCollection GetQueryString()
        {
            var args = new QueryStringCollection();

            if (ContentTypes != null)
            {
                // Add is called once per type under the same key, so two types produce two "type"
                // pairs, each with the enum member name as its value.
                foreach (var type in ContentTypes)
                {
                    args.Add("type", type.ToString());
                }
            }

            return args;
        }
    }
}
