using DalleVik.Portable.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleVik.Portable.Storage
{
    /// <summary>
    /// Recent search storage with a count, a query lookup that takes a resultcount, and removal of
    /// the oldest item.
    /// </summary>
    public interface IRecentSearchRepository : IRepository<RecentSearch>, IWipeable
    {
        Task<int> GetCount();

        Task<List<RecentSearch>> FindByQuery(string query, int resultcount);

        Task DeleteOldestItem();
    }
}
