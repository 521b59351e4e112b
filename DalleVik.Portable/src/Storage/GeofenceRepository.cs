/*
 * Stores geofences through the shared Repository base and exposes them to the synchronizer as a
 * local source. Each sync operation delegates to the base's Get, GetAll, Upsert or Delete.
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

namespace DalleVik.Portable.Storage
{
    public class GeofenceRepository : Repository<Geofence>, ISynchronizableSource<Geofence>, IEnableLogger
    {
        public GeofenceRepository(IBlobCache blobCache, IEventHub eventHub, IInMemoryDataCache<Geofence> inMemoryDataCache)
            : base(blobCache, eventHub, inMemoryDataCache)
        {
        }
        #region ISynchronizableSource methods/properties

        public SyncType SyncType => SyncType.Local;

        public async Task DeleteModel(Geofence model)
        {
            await this.Delete(model.GuidKey);
        }

        public Task<Geofence> GetModel(Guid id, bool summaryDataOnly = false)
        {
            // The key is the Guid's default string form, so a lookup hits only entries whose
            // GuidKey was stored in that same form.
            return this.Get(id.ToString());
        }

        public async Task<IEnumerable<Geofence>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
        {
            var result = await this.GetAll();
            if (receivedAfter != null)
            {
                // The comparison is strictly later: with receivedAfter at 10:00, a geofence last
                // modified at exactly 10:00 is left out. A null receivedAfter returns everything.
                result = result.Where(r=> r.LastModifiedDate > receivedAfter);
            }
            return result;
        }

        public async Task StoreModel(Geofence model)
        {
            await this.Upsert(model);
        }
        #endregion
    }
}
