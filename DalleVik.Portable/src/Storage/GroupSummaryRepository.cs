/*
 * Exposes stored group summaries to the synchronizer as a local source that is written only as a
 * whole collection. A single-id fetch throws, and reads return the full set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Akavache;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Storage
{
    public class GroupSummaryRepository : Repository<GroupSummary>, IGroupSummaryRepository
    {
        #region Properties
        #region IRepository implementation

        public SyncType SyncType => SyncType.Local;

        #endregion
        #endregion
        #region Constructor
        public GroupSummaryRepository(IBlobCache blobCache, IEventHub eventHub, IInMemoryDataCache<GroupSummary> inMemoryDataCache)
            : base(blobCache, eventHub, inMemoryDataCache)
        {
        }
        #endregion
        #region ISynchronizableSource methods/properties

        public Task DeleteModel(GroupSummary model)
        {
            // A null model is not rejected here; its null key is passed on to the base Delete.
            return this.Delete(model?.GuidKey, false, false);
        }

        public Task<GroupSummary> GetModel(Guid id, bool summaryDataOnly = false)
        {
            throw new NotImplementedException("Group Summary is a collection pull down only synchronization");
        }

        public async Task<IEnumerable<GroupSummary>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
        {
            // Unlike the other local sources, no receivedAfter filter is applied, so every stored
            // summary is returned each time.
            return await this.GetAll();
        }

        public Task StoreModel(GroupSummary model)
        {
            return this.Upsert(model);
        }
        #endregion
    }
}
