/*
 * Stores the feature-flag settings as one singleton record. The constructor passes the blob cache,
 * event hub and in-memory cache straight to SingletonRepository and adds no behaviour of its own.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Common.Events;
using Akavache;

namespace DalleVik.Portable.Storage
{
    public class ConfigurableFeatureFlagsRepository : SingletonRepository<ConfigurableFeatureFlags>, ISingletonRepository<ConfigurableFeatureFlags>
    {
        public ConfigurableFeatureFlagsRepository(
            IBlobCache blobCache,
            IEventHub eventHub,
            IInMemoryDataCache<ConfigurableFeatureFlags> inMemoryDataCache)
            : base(blobCache, eventHub, inMemoryDataCache)
        {
        }
    }
}
