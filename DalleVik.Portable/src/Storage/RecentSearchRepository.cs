/*
 * Keeps recent searches in the shared Repository base and answers count, text lookup and trimming
 * requests over GetAll. FindByQuery returns the newest matches first, and DeleteOldestItem removes
 * the entry with the earliest CreationDate, so the two together can keep a bounded history.
 */
using DalleVik.Portable.Common.Events;
using Akavache;
using DalleVik.Portable.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalleVik.Portable.Storage
{
    public class RecentSearchRepository : Repository<RecentSearch>, IRecentSearchRepository
    {
        public RecentSearchRepository(IBlobCache blobCache, IEventHub eventHub, IInMemoryDataCache<RecentSearch> inMemoryDataCache) : base(blobCache, eventHub, inMemoryDataCache)
        {
        }


        public async Task<int> GetCount()
        {
            // Refreshes ItemCount before reading it, so the value reflects the current store.
            await SetItemCount();
            return ItemCount;
        }

        /// <summary>
        /// The query is trimmed. If empty, the newest numberofResults searches come back; otherwise
        /// only entries whose Query contains it (case-sensitive). Any exception, including a null
        /// query, yields an empty list.
        /// </summary>
        public async Task<List<RecentSearch>> FindByQuery(string query, int numberofResults)
        {
            var queryResult = new List<RecentSearch>();
            try
            {
                var all = (await GetAll());
                queryResult = all != null && all.Any(rs => rs != null)
                    ? string.IsNullOrEmpty(query.Trim())
                        ? queryResult = all.OrderByDescending(rs => rs.CreationDate).Take(numberofResults).ToList()
                        : all.Where(rs => rs.Query.Contains(query.Trim())).OrderByDescending(rs => rs.CreationDate).Take(numberofResults).ToList()
                    : queryResult = new List<RecentSearch>();

            }
            catch
            {
                queryResult = new List<RecentSearch>();
            }

            return queryResult;
        }

        public async Task DeleteOldestItem()
        {
            var all = await GetAll();
            if (all != null && all.Any(rs => rs != null))
            {
                // In descending CreationDate order, the last entry is the oldest one.
                var entityToDelete = all.OrderByDescending(rs => rs.CreationDate).LastOrDefault();
                if (entityToDelete != null && entityToDelete.GuidKey != null)
                    await Delete(entityToDelete.GuidKey);
            }
        }
    }
}
