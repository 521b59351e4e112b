/*
 * Stores models keyed by map tile, turning each Tile into a Guid through the subclass's ToGuid and
 * using that Guid's string as the storage key. Upsert stamps the Guid on the model after the
 * caller's action runs, so it cannot be overridden there. ToGuid must return the same Guid for the
 * same tile for Get to find what Upsert wrote.
 */
using System;
using System.Threading.Tasks;
using Akavache;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Storage
{
    public abstract class TiledModelRepository<T> : Repository<T>, ITiledModelRepository<T> where T : ModelBase
    {
        public TiledModelRepository(IBlobCache blobCache,
                                    IEventHub eventHub,
                                    IInMemoryDataCache<T> inMemoryDataCache) : base(blobCache,
                                                                                     eventHub,
                                                                                     inMemoryDataCache)
        {
        }

        public async Task Upsert(Action<T> action, Tile key)
        {
            var guid = ToGuid(key);

            await Upsert(c =>
            {
                action(c);
                c.Guid = guid;

            }, guid.ToString(), true);
        }

        public async Task<T> Get(Tile key)
        {
            var guid = ToGuid(key);
            return await Get(guid.ToString(), false);
        }

        protected abstract Guid ToGuid(Tile tile);
    }
}
