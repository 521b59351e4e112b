/*
 * Keeps the single RemoteFeatureFlags object through the SingletonRepository base, which receives
 * the blob cache, event hub and in-memory cache and supplies all of the behaviour.
 */
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using Akavache;

namespace DalleVik.Portable.Storage
{
    public class RemoteFeatureFlagsRepository : SingletonRepository<RemoteFeatureFlags>, ISingletonRepository<RemoteFeatureFlags>
    {
        public RemoteFeatureFlagsRepository(IBlobCache blobCache, IEventHub eventHub, IInMemoryDataCache<RemoteFeatureFlags> inMemoryDataCache) : base(blobCache, eventHub, inMemoryDataCache)
        {
        }
    }
}
