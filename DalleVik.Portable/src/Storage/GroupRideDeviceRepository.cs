/*
 * Stores group ride devices as a local sync source. Each StoreModel call first removes every
 * stored device sharing the incoming DeviceId, then upserts the new one, so afterwards only the
 * new record carries that DeviceId. The removal bypasses the base Delete and works directly on the
 * blob cache, in-memory cache and event hub the base also receives, so it updates all three
 * itself. Fetching a single device by id is not supported and throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Akavache;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.Synchronizer2;
using Splat;

namespace DalleVik.Portable.Storage
{
    public class GroupRideDeviceRepository : Repository<GroupRideDevice>, IGroupRideDeviceRepository, IEnableLogger
    {
        #region Properties
        #region IRepository implementation

        public SyncType SyncType => SyncType.Local;

        #endregion
        #endregion
        /// <summary>
        /// Copies of the constructor arguments, held so DeleteExistingWithSameDeviceId can reach
        /// the caches and the hub directly.
        /// </summary>
        private readonly IBlobCache blobCache;
        private readonly IEventHub eventHub;
        private readonly IInMemoryDataCache<GroupRideDevice> inMemoryDataCache;

        public GroupRideDeviceRepository(IBlobCache blobCache, IEventHub eventHub, IInMemoryDataCache<GroupRideDevice> inMemoryDataCache)
            : base(blobCache, eventHub, inMemoryDataCache)
        {
            this.blobCache = blobCache;
            this.eventHub = eventHub;
            this.inMemoryDataCache = inMemoryDataCache;
        }

        #region ISynchronizableSource methods/properties

        public async Task DeleteModel(GroupRideDevice model)
        {
            await this.Delete(model.GuidKey);
        }

        public Task<GroupRideDevice> GetModel(Guid id, bool summaryDataOnly = false)
        {
            throw new NotImplementedException("Group Ride Device is a pull down only synchronization, per device synching is not supported");
        }

        public async Task<IEnumerable<GroupRideDevice>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
        {
            var result = await this.GetAll();
            if (receivedAfter != null)
            {
                result = result.Where(r => r.LastModifiedDate > receivedAfter);
            }
            return result;
        }

        public async Task StoreModel(GroupRideDevice model)
        {
            // The order matters: deleting after the upsert would also remove the new record, since
            // it has the same DeviceId.
            await this.DeleteExistingWithSameDeviceId(model);
            await this.Upsert(model);
        }
        #endregion
        #region Utility
        /// <summary>
        /// Since we don't track device id, despite storing it as an object, we have to specifically go looking for it.
        /// </summary>
        private async Task DeleteExistingWithSameDeviceId(GroupRideDevice model)
        {
            if (model == null)
            {
                return;
            }
            var items = await this.GetAllByDeviceId(model.DeviceId);
            if (items != null && items.Any())
            {
                var existingModelKeys = items.Select(x => x.GuidKey).ToList();
                // The whole batch is invalidated in one call. The model's own key is included if
                // it was already stored, and the following Upsert writes it back.
                await this.blobCache.InvalidateObjects<GroupRideDevice>(existingModelKeys).ToTask();
                foreach (var item in existingModelKeys)
                {
                    this.inMemoryDataCache.Remove(item);
                    // Subscribers get one Delete message per removed record, carrying the key
                    // parsed back into a Guid.
                    this.eventHub.Publish(new RepositoryUpdatedMessage<GroupRideDevice>(RepositoryOperation.Delete, Guid.Parse(item)));
                }
            }
        }

        private async Task<IEnumerable<GroupRideDevice>> GetAllByDeviceId(String deviceId)
        {
            var result = new List<GroupRideDevice>();
            try
            {
                var items = await this.GetAll();
                // DeviceId is matched by ordinal string equality, so values differing only in case
                // count as distinct devices. Any failure while loading is logged and yields an
                // empty list, so nothing is deleted.
                result.AddRange(items?.Where(x => x.DeviceId == deviceId)?.ToList()?? Enumerable.Empty<GroupRideDevice>());
            }
            catch (Exception e)
            {
                this.Log().Warn(e, $"Failed to get all group rides for the specified device identifier, '{deviceId}'.");
            }
            return result;
        }
        #endregion
    }
}
