namespace DalleVik.Portable.Storage
{
    using Akavache;
    using DalleVik.Portable.Common.Events;
    using DalleVik.Portable.Models;
    using DalleVik.Portable.Synchronizer2;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// <seealso cref="Repository{Share}" />
    /// </summary>
    public class ShareRepository : Repository<Share>, ISynchronizableSource<Share>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ShareRepository"/> class.
        /// </summary>
        /// <param name="blobCache">The BLOB cache.</param>
        public ShareRepository(IBlobCache blobCache, IEventHub eventHub, IInMemoryDataCache<Share> inMemoryDataCache)
            : base(blobCache, eventHub, inMemoryDataCache)
        {
        }

        /// <inheritdoc/>
        public SyncType SyncType => SyncType.Local;

        /// <inheritdoc/>
        public async Task DeleteModel(Share model)
        {
            await Delete(model.GuidKey);
        }

        /// <inheritdoc/>
        public async Task<Share> GetModel(Guid id, bool summaryDataOnly = false)
        {
            // We don't support summary data for this repository
            return await Get(id.ToString(), includeSoftDeleted: true);
        }

        /// <inheritdoc/>
        public async Task<IEnumerable<Share>> GetModels(bool summaryDataOnly = false, DateTime? receivedAfter = null)
        {
            // We don't support summary data for this repository
            var models = await GetAll(includeSoftDeleted: true);

            // With no cutoff every share comes back, soft-deleted ones included, so deletions
            // still reach the sync.
            if (receivedAfter != null)
            {
                // The test is strictly later than the cutoff: a share last modified at exactly
                // receivedAfter is left out.
                models = models.Where(r => r.LastModifiedDate > receivedAfter);
            }

            // When filtered, the result is a deferred query that runs again each time the caller
            // enumerates it.
            return models;
        }

        /// <inheritdoc/>
        public async Task StoreModel(Share model)
        {
            await Upsert(model, false, false, true);
        }
    }
}
