using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Storage
{
    /// <summary>
    /// Class InMemoryDataCache.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class InMemoryDataCache<T> : IInMemoryDataCache<T>, IWipeable
    {
        /// <summary>
        /// Each item keeps the expiration in force when it was stored, so changing this affects
        /// only later stores. The default is ten minutes.
        /// </summary>
        public TimeSpan Expiration { get; set; } = TimeSpan.FromMinutes(DefaultCacheTimeInMinutes);
        private const int DefaultCacheTimeInMinutes = 10;

        private readonly IDictionary<string, CacheItem> cache = new ConcurrentDictionary<string, CacheItem>();

        public InMemoryDataCache()
        {
        }

        private class CacheItem
        {
            public CacheItem(string key, T value, TimeSpan expiresAfter)
            {
                Key = key;
                Value = value;
                ExpiresAfter = expiresAfter;
            }

            /// <summary>
            /// Stamped when Store builds the item, and age is measured from this point by the local
            /// clock.
            /// </summary>
            internal DateTimeOffset Created { get; } = DateTimeOffset.Now;

            public string Key { get; }

            public T Value { get; }

            internal TimeSpan ExpiresAfter { get; }
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            this.cache.Clear();
        }

        /// <summary>
        /// Retrieves the value associated with the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>T Value.</returns>
        public T Retrieve(string key)
        {
            // Missing and expired keys both return default(T), so a miss cannot be told apart from
            // a stored default value. An item stored at t with ten minutes is returned at t+9 min.
            // At t+10 min it misses and is removed.
            if (!this.cache.ContainsKey(key))
            {
                return default(T);
            }

            var value = this.cache[key];

            if (DateTimeOffset.Now - value.Created < value.ExpiresAfter)
            {
                return value.Value;
            }

            // In case expired
            this.cache.Remove(key);
            return default(T);
        }

        /// <summary>
        /// Stores the specified value and associates it with the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void Store(string key, T value)
        {
            // Overwrites any existing item and restarts its expiry clock.
            this.cache[key] = new CacheItem(key, value, Expiration);
        }

        /// <summary>
        /// Returns only live values and evicts expired ones in the same pass. Expired items are
        /// collected first and removed after the scan.
        /// </summary>
        public IEnumerable<T> RetrieveAll()
        {
            var items = new List<T>();
            var removeItems = new List<CacheItem>();
            foreach (var item in this.cache.Values)
            {
                if (DateTimeOffset.Now - item.Created >= item.ExpiresAfter)
                {
                    removeItems.Add(item);
                }
                else
                {
                    items.Add(item.Value);
                }
            }
            foreach (var item in removeItems)
            {
                this.cache.Remove(item.Key);
            }
            return items;
        }
        /// <summary>
        /// Determines whether the object referenced by the specified key is contained in the cache.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns><c>true</c> if [contains] [the specified key]; otherwise, <c>false</c>.</returns>
        public bool ContainsKey(string key)
        {

            CacheItem value;

            if (this.cache.TryGetValue(key, out value))
            {
                // Same boundary as Retrieve: an age exactly equal to ExpiresAfter counts as
                // expired.
                if (DateTimeOffset.Now - value.Created < value.ExpiresAfter)
                {
                    return true;
                }

                // In case expired
                this.cache.Remove(key);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Removes the object associated with the given key.
        /// </summary>
        /// <param name="key">The key.</param>
        public void Remove(string key)
        {
            this.cache.Remove(key);
        }

        /// <summary>
        /// The zero delay only makes the method awaitable, and the clear itself is synchronous.
        /// </summary>
        public async Task Wipe()
        {
            await Task.Delay(0);
            this.Clear();
        }
    }
}
