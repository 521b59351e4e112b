/*
 * Stores images locally and offers only the unsynced ones to the synchronizer. An extra Upsert
 * overload can skip images that already exist. It can also mark an image as synced before saving,
 * which keeps that image out of GetModels.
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
    public class ImageRepository : Repository<ImageModel>, ISynchronizableSource<ImageModel>
    {
        public ImageRepository(IBlobCache blobCache, IEventHub eventHub, IInMemoryDataCache<ImageModel> inMemoryDataCache)
            : base(blobCache, eventHub, inMemoryDataCache)
        {
        }
        /// <summary>
        /// keepExisting leaves a stored image as it is; doNotSync marks the image as already on the server.
        /// </summary>
        public async Task Upsert(ImageModel model, bool keepExisting, bool doNotSync)
        {
            // When keepExisting finds a stored image, nothing changes, including the HasBeenSynced
            // flag of the incoming model.
            if (keepExisting && await this.Get(model.GuidKey) != null)
                return;
            if (doNotSync)
                model.HasBeenSynced = true;
            await this.Upsert(model);
        }

        #region ISynchronizableSource methods/properties

        public SyncType SyncType => SyncType.Local;

        public async Task DeleteModel(ImageModel model)
        {
            await this.Delete(model.GuidKey);
        }

        public async Task<ImageModel> GetModel(Guid id, bool summaryDataOnly = false)
        {
            return await this.Get(id.ToString());
        }

        public async Task<IEnumerable<ImageModel>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
        {
            var result = await this.GetAll();
            if (receivedAfter != null)
            {
                result = result.Where(r => r.LastModifiedDate > receivedAfter);
            }
            // This filter is applied after the date filter. An image modified after receivedAfter
            // is still skipped once HasBeenSynced is true, so images stored with doNotSync are not
            // returned here.
            result = result.Where(i => !i.HasBeenSynced);
            return result;
        }

        public async Task StoreModel(ImageModel model)
        {
            await this.Upsert(model);
        }
        #endregion
    }
}
