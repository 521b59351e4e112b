/*
 * Stores maintenance reminders through the base Repository and exposes them to the synchronizer as
 * a local sync source. Each call forwards to the base Get, GetAll, Upsert or Delete with fixed
 * flag values. GetModels can narrow the reminders to those whose LastModifiedDate falls after a
 * given time.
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
    public class MaintenanceReminderRepository : Repository<MaintenanceReminder>,
        ISynchronizableSource<MaintenanceReminder>
    {
        public MaintenanceReminderRepository(IBlobCache blobCache, IEventHub eventHub, IInMemoryDataCache<MaintenanceReminder> inMemoryDataCache) : base(blobCache, eventHub, inMemoryDataCache)
        {
        }

        public SyncType SyncType => SyncType.Local;

        public async Task DeleteModel(MaintenanceReminder model)
        {
            // Both Delete flags are true here, while the record repository passes false for the
            // second one.
            await Delete(model.GuidKey, true, true);
        }

        /// <summary>
        /// This passes no includeSoftDeleted flag, so it uses Get's default, unlike the record and
        /// notification repositories.
        /// </summary>
        public async Task<MaintenanceReminder> GetModel(Guid id, bool summaryDataOnly = false)
        {
            return await Get(id.ToString());
        }


        public async Task<IEnumerable<MaintenanceReminder>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
        {
            // A reminder whose LastModifiedDate equals receivedAfter is dropped, because the
            // comparison below is strict.
            var reminders = await GetAll();
            // A null result from GetAll is returned as null rather than as an empty sequence.
            if (receivedAfter.HasValue && reminders != null)
                reminders = reminders.Where(x => x.LastModifiedDate > receivedAfter);
            return reminders;
        }

        public async Task StoreModel(MaintenanceReminder model)
        {
            // These Upsert flags (true, false, true) differ from the record and notification
            // repositories, which both pass false, true, true.
            await Upsert(model, true, false, true);
        }
    }
}
