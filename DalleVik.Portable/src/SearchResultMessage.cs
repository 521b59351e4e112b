/*
 * Wraps one SearchResult, fixed at construction through a private setter; a null value is not
 * rejected.
 */
using DalleVik.Portable.Models;

namespace DalleVik.Portable
{
    public class SearchResultMessage
    {
        public SearchResultMessage(SearchResult search)
        {
            Search = search;
        }

        public SearchResult Search { get; private set; }
    }
}
