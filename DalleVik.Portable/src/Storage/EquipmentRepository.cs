/*
 * Stores equipment records in the blob-cache repository and exposes them to the synchronizer as a
 * local source. The ISynchronizableSource members map onto the base Get, GetAll, Upsert and Delete
 * calls. GetModels can narrow the list to records modified after a cutoff. FindByDeviceUuid
 * searches the stored list for the equipment whose BLE identifier matches a device UUID.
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
    public class EquipmentRepository : Repository<Equipment>, IEquipmentRepository, ISynchronizableSource<Equipment>
    {
        public EquipmentRepository(IBlobCache blobCache, IEventHub eventHub, IInMemoryDataCache<Equipment> inMemoryDataCache)
            : base(blobCache, eventHub, inMemoryDataCache)
        { }

        /// <summary>
        /// Hides the base SyncType so this source reports Local.
        /// </summary>
        public new SyncType SyncType => SyncType.Local;

        public Task DeleteModel(Equipment model)
        {
            return Delete(model.GuidKey, true, true);
        }

        public new async Task<Equipment> GetModel(Guid id, bool summaryDataOnly = false)
        {
            return await Get(id.ToString(), true);
        }

        public async Task<IEnumerable<Equipment>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
        {
            var result = await GetAll(true);

            if (receivedAfter != null)
            {
                // The cutoff is strict, so a record modified exactly at receivedAfter is left out.
                result = result.Where(r => r.LastModifiedDate > receivedAfter);
            }

            return result;
        }

        public async Task StoreModel(Equipment model)
        {
            await Upsert(model, false, true, true);
        }

        /// <summary>
        /// Matching ignores case by upper-casing both sides; null or empty input, no match and any
        /// exception all return null.
        /// </summary>
        public async Task<Equipment> FindByDeviceUuid(string deviceUuid)
        {
            Equipment result = null;

            if (String.IsNullOrEmpty(deviceUuid))
            {
                return result;
            }

            try
            {
                var models = await GetAll();

                if (models != null && models.Any(a => a != null))
                {
                    // Null entries and null identifiers are skipped, and the first match wins if
                    // several share an identifier.
                    result =
                        models.FirstOrDefault(a => a != null && a.BleDeviceIdentifier?.ToUpper() == deviceUuid.ToUpper());
                }
            }
            catch
            {
                result = null;
            }
            return result;
        }
    }
}
