/*
 * Collections are kept here as the local side of sync, with every read, write and delete going
 * through the generic repository base over the blob cache. Incremental reads load the full set and
 * then filter it by modified date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Akavache;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.Synchronizer2;
using Splat;
using RemoteCollection = DalleVik.Portable.Models.Collection;

namespace DalleVik.Portable.Storage
{
    /// <summary>
    /// Local sync source for collections, backed by the blob cache repository.
    /// </summary>
    public class CollectionRepository : Repository<RemoteCollection>, ICollectionRepository, ISynchronizableSource<RemoteCollection>
    {
        public CollectionRepository(IBlobCache blobCache, IEventHub eventHub, IInMemoryDataCache<RemoteCollection> inMemoryDataCache)
            : base(blobCache, eventHub, inMemoryDataCache)
        {
        }

        /// <summary>
        /// Tells the synchronizer that this source holds the local copies.
        /// </summary>
        public SyncType SyncType => SyncType.Local;

        // ISynchronizableSource

        public Task DeleteModel(RemoteCollection model)
        {
            // Only the model's GuidKey is passed on, so the delete is chosen by key alone.
            return Delete(model.GuidKey, true, true);
        }

        public async Task<RemoteCollection> GetModel(Guid id, bool summaryDataOnly = false)
        {
            return await Get(id.ToString(), true);
        }

        /// <summary>
        /// With receivedAfter at 10:00, a collection modified at 10:00 is dropped and one modified
        /// at 10:01 is kept. Without receivedAfter, every stored collection is returned.
        /// </summary>
        public async Task<IEnumerable<RemoteCollection>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
        {
            var collections = await GetAll(true);
            if (receivedAfter.HasValue)
            {
                // Collections with null Snapshots are always kept whatever their modified date, so
                // every incremental read returns them.
                collections = collections.Where(r => r.LastModifiedDate > receivedAfter || r.Snapshots == null);
            }

            return collections;
        }
        
        public async Task StoreModel(RemoteCollection model)
        {
            await Upsert(model, false, true, true);
        }
    }
}
