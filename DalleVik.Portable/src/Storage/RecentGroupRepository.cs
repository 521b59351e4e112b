/*
 * Gives RecentGroup models the base Repository storage unchanged, passing the blob cache, event
 * hub and in-memory cache straight through.
 */
using DalleVik.Portable.Common.Events;
using Akavache;
using DalleVik.Portable.Models.GroupRide;

namespace DalleVik.Portable.Storage
{
    public class RecentGroupRepository : Repository<RecentGroup>
    {
        public RecentGroupRepository(IBlobCache blobCache, IEventHub eventHub, IInMemoryDataCache<RecentGroup> inMemoryDataCache) : base(blobCache, eventHub, inMemoryDataCache)
        {
        }
    }
}
