/*
 * Stores notifications through the shared Repository base as a local synchronizable source, with
 * the Dismissed status serving as the deletion marker. DeleteModel keeps the entry: it sets
 * Dismissed and upserts the notification again. GetAll then hides dismissed notifications unless
 * soft-deleted items are requested. The sync reads in GetModel and GetModels pass true, so
 * dismissed notifications are still returned there.
 */
using Polaris.ConnectedVehicle.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Helpers;
using DalleVik.Portable.Common;
using DalleVik.Portable.Common.Events;
using Akavache;
using DalleVik.Portable.Models.Notifications.Abstractions;
using Splat;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Storage
{
    public class NotificationRepository : Repository<NotificationBase>, IEnableLogger, ISynchronizableSource<NotificationBase>
    {
        public NotificationRepository(IBlobCache blobCache, IEventHub eventHub, IInMemoryDataCache<NotificationBase> inMemoryDataCache) : base(blobCache, eventHub, inMemoryDataCache)
        {
        }

        public SyncType SyncType => SyncType.Local;

        /// <summary>
        /// With includeSoftDeleted false, both the base filter and the Dismissed filter apply. With
        /// true, the base result comes back as it is, dismissed items included.
        /// </summary>
        public override async Task<IEnumerable<NotificationBase>> GetAll(bool includeSoftDeleted = false)
        {
            var notifications = await base.GetAll(includeSoftDeleted);
            if (includeSoftDeleted)
            {
                return notifications;
            }

            return notifications.Where(notification => notification.NotificationStatus != NotificationStatus.Dismissed).ToList();
        }

        public async Task DeleteModel(NotificationBase model)
        {
            // Setting the status first means the upsert in StoreModel saves it, so the
            // notification stays stored and is only hidden from default GetAll calls.
            model.NotificationStatus = NotificationStatus.Dismissed;
            await StoreModel(model);
        }

        public async Task<NotificationBase> GetModel(Guid id, bool summaryDataOnly = false)
        {
            return await Get(id.ToString(), true);
        }

        public async Task<IEnumerable<NotificationBase>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
        {
            // GetAll(true) skips the Dismissed filter, so dismissed notifications modified after
            // receivedAfter are returned as well.
            var notifications = await GetAll(true);
            if (receivedAfter.HasValue)
                notifications = notifications.Where(r => r.LastModifiedDate > receivedAfter);
            return notifications;
        }

        public async Task StoreModel(NotificationBase model)
        {
            await Upsert(model, false, true, true);
        }
    }
}
