/*
 * Stores events in the blob-cache repository and exposes them to the synchronizer as a local
 * source, mapping its members onto the base Get, GetAll, Upsert and Delete calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Akavache;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Storage
{
    public class EventRepository : Repository<Event>, IEventRepository, ISynchronizableSource<Event>
    {
        public EventRepository(IBlobCache blobCache, IEventHub eventHub, IInMemoryDataCache<Event> inMemoryDataCache)
            : base(blobCache, eventHub, inMemoryDataCache)
        { }

        public new SyncType SyncType => SyncType.Local;

        public Task DeleteModel(Event model)
        {
            return Delete(model.GuidKey, true, true);
        }

        public new async Task<Event> GetModel(Guid id, bool summaryDataOnly = false)
        {
            return await Get(id.ToString(), true);
        }

        public async Task<IEnumerable<Event>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
        {
            var result = await GetAll(true);

            if (receivedAfter != null)
            {
                // Events with no Snapshots are returned whatever their modification date,
                // alongside those changed strictly after receivedAfter.
                result = result.Where(r => r.LastModifiedDate > receivedAfter || r.Snapshots == null);
            }

            return result;
        }

        public async Task StoreModel(Event model)
        {
            await Upsert(model, false, true, true);
        }
    }
}
