/*
 * Finds, adds and deletes recent searches. Queries return DefaultSearchCount, three records,
 * unless the caller passes a count, and add and delete are generic over RecentSearch subtypes.
 */
using DalleVik.Portable.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services.RecentSearches
{
    public interface IRecentSearchService
    {
        const int DefaultSearchCount = 3;
        Task<List<RecentSearch>> FindRecentSearches(string query, int recordcount = DefaultSearchCount);
        Task<T> AddRecentSearch<T>(T model) where T : RecentSearch;
        Task DeleteRecentSearch<T>(T model) where T : RecentSearch;
    }
}
