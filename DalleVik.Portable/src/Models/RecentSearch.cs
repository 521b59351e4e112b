/*
 * Records one past search. Its constructor classifies it as atomic or as a chosen suggestion and
 * stamps it with a new Guid and the current local time. Each setter returns early on an equal
 * value; otherwise it stores the value, sets IsChanged and raises the property's name.
 */
using System;
namespace DalleVik.Portable.Models
{
    public class RecentSearch : ModelBase
    {
        private string query;
        private RecentSearchType recentSearchType;
        private SearchResult recentSearchItem;

        /// <summary>
        /// Leaves Guid, CreationDate and the fields unset.
        /// </summary>
        public RecentSearch()
        {
        }

        /// <summary>
        /// With a search item, the entry is a SearchSuggestion; without one, it is Atomic. Every
        /// call gets a new Guid and DateTime.Now, so repeating a query creates a distinct entry.
        /// </summary>
        public RecentSearch(string query, SearchResult searchItem = null)
        {
            Query = query;
            RecentSearchItem = searchItem;
            if (RecentSearchItem != null)
            {
                RecentSearchType = RecentSearchType.SearchSuggestion;
            }
            else
            {
                RecentSearchType = RecentSearchType.Atomic;
            }
            Guid = Guid.NewGuid();
            CreationDate = DateTime.Now;
        }

        public string Query
        {
            get => query;
            set
            {
                if (string.Equals(query, value))
                {
                    return;
                }

                query = value;
                IsChanged = true;
                OnPropertyChanged(nameof(Query));
            }
        }

        public RecentSearchType RecentSearchType
        {
            get => recentSearchType;
            set
            {
                if (recentSearchType == value)
                {
                    return;
                }

                recentSearchType = value;
                IsChanged = true;
                OnPropertyChanged(nameof(RecentSearchType));
            }
        }

        public SearchResult RecentSearchItem
        {
            get => recentSearchItem;
            set
            {
                if (Equals(recentSearchItem, value))
                {
                    return;
                }

                recentSearchItem = value;
                IsChanged = true;
                OnPropertyChanged(nameof(RecentSearchItem));
            }
        }
    }
}
