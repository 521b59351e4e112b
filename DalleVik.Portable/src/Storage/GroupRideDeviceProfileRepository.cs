/*
 * Exposes stored group ride device profiles to the synchronizer as a local source. Every operation
 * forwards to the Repository base and returns the base's task directly instead of awaiting it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Akavache;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.Synchronizer2;
using Splat;

namespace DalleVik.Portable.Storage
{
    public class GroupRideDeviceProfileRepository : Repository<GroupRideDeviceProfile>, IGroupRideDeviceProfileRepository, IEnableLogger
    {
        public GroupRideDeviceProfileRepository(IBlobCache blobCache, IEventHub eventHub, IInMemoryDataCache<GroupRideDeviceProfile> inMemoryDataCache)
            : base(blobCache, eventHub, inMemoryDataCache)
        {
        }
        #region ISynchronizableSource methods/properties

        public SyncType SyncType => SyncType.Local;

        public Task DeleteModel(GroupRideDeviceProfile model)
        {
            return this.Delete(model.GuidKey);
        }

        public Task<GroupRideDeviceProfile> GetModel(Guid id, bool summaryDataOnly = false)
        {
            // Looks up by the Guid's default string form, which must match how GuidKey is stored
            // for a hit.
            return this.Get(id.ToString());
        }

        public async Task<IEnumerable<GroupRideDeviceProfile>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
        {
            var result = await this.GetAll();
            if (receivedAfter != null)
            {
                // Keeps only profiles modified strictly after receivedAfter; a null receivedAfter
                // keeps all of them.
                result = result.Where(r => r.LastModifiedDate > receivedAfter);
            }
            return result;
        }

        public Task StoreModel(GroupRideDeviceProfile model)
        {
            return this.Upsert(model);
        }
        #endregion
    }
}
