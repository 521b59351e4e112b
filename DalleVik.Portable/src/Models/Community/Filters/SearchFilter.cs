/*
 * Carries a free-text search. The label is the query as stored, possibly null, while empty or
 * whitespace-only text sends no search argument.
 */
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Models.Community.Filters
{
    public class SearchFilter : IExploreFilter
    {
        public SearchFilter()
        {
        }

        public SearchFilter(string query)
        {
            Query = query;
        }

        public bool IsEnabled { get; set; } = true;
        public string Query { get; set; }

        public string GetDisplayText()
        {
            return Query;
        }

        public QueryStringCollection GetQueryString()
        {
            var args = new QueryStringCollection();

            if (!string.IsNullOrWhiteSpace(Query))
            {
                args.Add("search", Query);
            }

            return args;
        }
    }
}
