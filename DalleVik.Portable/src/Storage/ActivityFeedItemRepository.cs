/*
 * Adapts the generic activity feed item repository to the synchronizer's source interface, so the
 * sync engine can read, filter, store and delete items through the base repository's Get, GetAll,
 * Upsert and Delete calls. It reports itself as the local side of a sync.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Akavache;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Synchronizer2;
using Splat;

namespace DalleVik.Portable.Storage
{
    public class ActivityFeedItemRepository : Repository<ActivityFeedItem>, IEnableLogger, ISynchronizableSource<ActivityFeedItem>
    {
        public ActivityFeedItemRepository(IBlobCache blobCache, IEventHub eventHub, IInMemoryDataCache<ActivityFeedItem> inMemoryDataCache) : base(blobCache, eventHub, inMemoryDataCache)
        {
        }

        public SyncType SyncType => SyncType.Local;

        public async Task DeleteModel(ActivityFeedItem model)
        {
            // Deletes by the item's GuidKey, passing the two flags straight to the base Delete.
            await Delete(model.GuidKey, true, true);
        }

        public async Task<ActivityFeedItem> GetModel(Guid id, bool summaryDataOnly = false)
        {
            return await Get(id.ToString(), summaryDataOnly);
        }

        public async Task<System.Collections.Generic.IEnumerable<ActivityFeedItem>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
        {
            // Loads every item with the flag set to true whatever summaryDataOnly says, so the
            // date filter below runs in memory after a full load.
            var activityFeedItems = await GetAll(true);
            if(receivedAfter.HasValue)
            {
                // Keeps only items modified strictly after the cutoff: with a cutoff of 10:00, an
                // item modified at 10:00 is dropped. An item with no LastModifiedDate compares
                // false and is dropped too. The Where is lazy and runs again each time the result
                // is enumerated.
                activityFeedItems = activityFeedItems.Where(r => r.LastModifiedDate > receivedAfter);
            }

            return activityFeedItems;
        }

        public async Task StoreModel(ActivityFeedItem model)
        {
            await SaveActivityFeedItem(model);
        }
        
        private async Task SaveActivityFeedItem(ActivityFeedItem activityFeedItem)
        {
            // A null item is ignored and the call completes without error.
            if (activityFeedItem != null)
            {
                var existing = (await GetAll(false)).FirstOrDefault(x => x.GuidKey == activityFeedItem.GuidKey);
                if (activityFeedItem == null)
                {
                    await Create(activityFeedItem);
                }
                else
                {
                    await Upsert(activityFeedItem, true, false, true);
                }
            }
        }
    }
}
