/*
 * Persists maintenance service records through the shared Repository base and acts as a local
 * synchronizable source. GetModel, GetModels, StoreModel and DeleteModel map onto the base Get,
 * GetAll, Upsert and Delete, and their reads ask for soft-deleted records as well.
 * GetRecordsByVehicleId serves only live records of one vehicle, newest service date first.
 */
using DalleVik.Portable.Common.Events;
using Akavache;
using Polaris.ConnectedVehicle.Contracts;
using DalleVik.Portable.Models;
using DalleVik.Portable.Synchronizer2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace DalleVik.Portable.Storage
{
    /// <summary>
    /// Maintenance Record Repository
    /// </summary>
    public class MaintenanceRecordRepository : Repository<MaintenanceServiceRecord>, ISynchronizableSource<MaintenanceServiceRecord>
    {
        public MaintenanceRecordRepository(IBlobCache blobCache, IEventHub eventHub, IInMemoryDataCache<MaintenanceServiceRecord> memoryDataCache) : base(blobCache, eventHub, memoryDataCache)
        {
        }

        public SyncType SyncType => SyncType.Local;

        public async Task DeleteModel(MaintenanceServiceRecord model)
        {
            await Delete(model.GuidKey, false, true);
        }

        /// <summary>
        /// summaryDataOnly is ignored; the true given to Get is its includeSoftDeleted flag, so
        /// soft-deleted records are returned too.
        /// </summary>
        public async Task<MaintenanceServiceRecord> GetModel(Guid id, bool summaryDataOnly = false)
        {
            return await Get(id.ToString(), true);
        }


        /// <summary>
        /// Only records modified strictly after receivedAfter are kept, so a record modified
        /// exactly at that moment is skipped.
        /// </summary>
        public async Task<IEnumerable<MaintenanceServiceRecord>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
        {
            var records = await GetAll(true);
            if (receivedAfter.HasValue)
                records = records.Where(r => r.LastModifiedDate > receivedAfter);
            return records;
        }

        public async Task<List<MaintenanceServiceRecord>> GetRecordsByVehicleId(Guid vehicleId) => (await GetAll()).ToList()
            .Where(x => x.EquipmentId == vehicleId)
            .Where(v => !v.IsSoftDeleted)
            .OrderByDescending(m => m.ServiceDate).ToList();

        public async Task StoreModel(MaintenanceServiceRecord model)
        {
            await Upsert(model, false, true, true);
        }
    }
}
