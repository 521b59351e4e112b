/*
 * A named SearchResult list; the constructor copies the passed results into it.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    public class SearchGroup : List<SearchResult>
    {
        public string GroupName { get; set; }

        public SearchGroup(string name, List<SearchResult> searchResults) : base(searchResults)
        {
            GroupName = name;
        }
    }
}
