using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Splat;
using Akavache;

namespace DalleVik.Portable.Storage
{
    /// <summary>
    /// Local app data cache that allows storage of objects to disk
    /// Based on the Akavache library.
    /// </summary>
    public interface ILocalDataCache 
    {
        /// <summary>
        /// Returns local cached data based on a given storage key.
        /// </summary>
        /// <returns>The retrieve.</returns>
        /// <param name="key">Key.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        Task<T> Retrieve<T>(string key);

        /// <summary>
        /// Insert an object to the cache with the given storage key and expiration time allowed.
        /// </summary>
        /// <returns>Task with the key that was used to store the object</returns>
        /// <param name="key">Key that will be used to access the data</param>
        /// <param name="value">Object that is being cached.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        Task Store<T>(string key, T value, TimeSpan? expirationOverride = null);

        /// <summary>
        /// Deletes the object with the given key from the cache.
        /// </summary>
        /// <param name="key">Key of the object to delete.</param>
        Task Delete(string key);

        /// <summary>
        /// Deletes all objects of a given type in the cache 
        /// </summary>
        /// <param name="getKey">function to generate a key for the given type</param>
        /// <typeparam name="T">Type of the object to delete.</typeparam>
        /// <returns></returns>
        Task DeleteAll<T>(Func<T, string> getKey);

        /// <summary>
        /// The time a previously cached value expires.
        /// Accessing an object after it expires is the same as accessing null.
        /// </summary>
        /// <value>The expiration.</value>
        TimeSpan? Expiration { get; set; }

        /// <summary>
        /// Gets the time stamp when the object was initially created.
        /// </summary>
        /// <returns>The object created.</returns>
        /// <param name="key">Key of the object</param>
        /// <typeparam name="T">Type of the object</typeparam>
        Task<DateTimeOffset?> GetObjectCreated<T>(string key);
    }
}
