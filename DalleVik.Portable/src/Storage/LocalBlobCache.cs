/*
 * Two thin wrappers over an Akavache blob cache. LocalBlobCache just exposes the cache it was
 * given. LocalDataCache offers keyed async retrieve, store and delete, with guards against empty
 * keys and null values and an optional default expiration. Akavache observables are turned into
 * tasks with ToTask and awaited with ConfigureAwait(false), so continuations are not bound to the
 * caller's context.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Akavache;
using Splat;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Storage
{
    public class LocalBlobCache : ILocalBlobCache
    {
        public LocalBlobCache(IBlobCache localBlobCache)
        {
            this.Local = localBlobCache;
           
        }

        public IBlobCache Local { get; private set; }
    }
}

namespace DalleVik.Portable.Storage
{
    public class LocalDataCache : ILocalDataCache
    {
        private IBlobCache blobCache;

        public LocalDataCache(IBlobCache blobCache)
        {
            this.blobCache = blobCache;
            // This is set on the injected cache object itself, so every other user of that
            // instance also reads DateTime values back with an unspecified kind.
            this.blobCache.ForcedDateTimeKind = DateTimeKind.Unspecified;
        }

        public TimeSpan? Expiration { get; set; }

        public async Task<T> Retrieve<T>(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return default(T);
            }
            var entity = default(T);

            try
            {
                entity = await this.blobCache.GetObject<T>(key).ToTask().ConfigureAwait(false);
            }
            catch (KeyNotFoundException)
            {
                //entity remains default;
            }
            
            return entity;
        }

        public async Task Store<T>(string key, T value, TimeSpan? expirationOverride = null)
        {
            if (string.IsNullOrEmpty(key) || object.ReferenceEquals(value, null))
            {
                return;
            }
            // The per-call override wins over Expiration, and with both null the object is stored
            // with no expiry. For example, an Expiration of 10 minutes and no override gives an
            // entry that expires 10 minutes after it is inserted.
            var expirationTime = expirationOverride ?? this.Expiration;
            if(expirationTime != null)
            {
                await this.blobCache.InsertObject(key, value, expirationTime.Value).ToTask().ConfigureAwait(false);
            }
            else
            {
                await this.blobCache.InsertObject(key, value).ToTask().ConfigureAwait(false);
            }
        }

        public async Task Delete(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }
            await this.blobCache.Invalidate(key).ToTask().ConfigureAwait(false);
        }


        public async Task DeleteAll<T>(Func<T, string> getKey)
        {
            if(getKey == null)
            {
                return;
            }

            var objects = await this.blobCache.GetAllObjects<T>().ToTask().ConfigureAwait(false);

            if(objects == null)
            {
                return;
            }

            // Keys are invalidated one after another; objects that are null or yield an empty key
            // are left in the cache.
            foreach (var ojb in objects)
            {
                if(object.ReferenceEquals(ojb, null))
                {
                    continue;
                }

                var key = getKey.Invoke(ojb);
                if (string.IsNullOrEmpty(key))
                {
                    continue;
                }

                await this.blobCache.Invalidate(key).ToTask().ConfigureAwait(false);
            }
        }

        public async Task<DateTimeOffset?> GetObjectCreated<T>(string key)
        {
            return await blobCache.GetObjectCreatedAt<T>(key);
        }
    }
}
