/*
 * Ties the base singleton repository to the Configuration model over an Akavache blob cache,
 * adding no behaviour of its own.
 */
using Akavache;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Storage
{
    /// <summary>
    /// Holds the app's one Configuration.
    /// </summary>
    public class ConfigurationRepository : SingletonRepository<Configuration>, ISingletonRepository<Configuration>
    {
        /// <summary>
        /// The blob cache is passed straight to the base class, which does all the storage work.
        /// </summary>
        public ConfigurationRepository(IBlobCache blobCache) : base(blobCache)
        {
        }
    }
}
