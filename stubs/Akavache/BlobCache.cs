// Stand-in for Akavache's IBlobCache and BlobCache caches: typed objects stored as JSON in SQLite databases under the app's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Newtonsoft.Json;

namespace Akavache
{
    /// <summary>
    /// Each of the three caches opens lazily on first access. Each entry holds its value as JSON
    /// together with the type's full name and its creation and expiry times in UTC ticks. Reading
    /// an expired entry deletes it and treats it as missing. Every operation runs immediately and
    /// returns either a one-value observable or an error observable.
    /// </summary>
    public interface IBlobCache : IDisposable
    {
        DateTimeKind? ForcedDateTimeKind { get; set; }

        IObservable<Unit> InsertObject<T>(string key, T value, DateTimeOffset? absoluteExpiration = null);
        IObservable<Unit> InsertObject<T>(string key, T value, TimeSpan expiration);
        IObservable<T> GetObject<T>(string key);
        IObservable<IEnumerable<T>> GetAllObjects<T>();
        IObservable<DateTimeOffset?> GetObjectCreatedAt<T>(string key);
        IObservable<Unit> Invalidate(string key);
        IObservable<Unit> InvalidateObjects<T>(IEnumerable<string> keys);
    }

    public static class BlobCache
    {
        private static readonly Lazy<IBlobCache> localMachine = new Lazy<IBlobCache>(() => Open("blobs.db"));
        private static readonly Lazy<IBlobCache> secure = new Lazy<IBlobCache>(() => Open("secret.db"));
        private static readonly Lazy<IBlobCache> inMemory = new Lazy<IBlobCache>(() => new SqliteBlobCache(":memory:"));

        public static string ApplicationName { get; set; }

        public static IBlobCache LocalMachine => localMachine.Value;
        public static IBlobCache Secure => secure.Value;
        public static IBlobCache InMemory => inMemory.Value;

        // The app's data folder: DALLEVIK_DATA, else a folder named for ApplicationName under the user's local app data.
        private static IBlobCache Open(string file)
        {
            var folder = Environment.GetEnvironmentVariable("DALLEVIK_DATA")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), ApplicationName ?? "Akavache");
            Directory.CreateDirectory(folder);
            return new SqliteBlobCache(Path.Combine(folder, file));
        }
    }

    internal sealed class CacheEntry
    {
        [SQLite.PrimaryKey]
        public string Key { get; set; }
        public string TypeName { get; set; }
        public string Value { get; set; }
        public long CreatedAt { get; set; }
        public long? ExpiresAt { get; set; }
    }

    internal sealed class SqliteBlobCache : IBlobCache
    {
        private readonly SQLite.SQLiteConnection connection;

        public SqliteBlobCache(string databasePath)
        {
            connection = new SQLite.SQLiteConnection(databasePath);
            connection.CreateTable<CacheEntry>();
        }

        public DateTimeKind? ForcedDateTimeKind { get; set; }

        private JsonSerializerSettings Settings => new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            DateTimeZoneHandling = ForcedDateTimeKind == DateTimeKind.Utc ? DateTimeZoneHandling.Utc
                : ForcedDateTimeKind == DateTimeKind.Local ? DateTimeZoneHandling.Local
                : ForcedDateTimeKind == DateTimeKind.Unspecified ? DateTimeZoneHandling.Unspecified
                : DateTimeZoneHandling.RoundtripKind,
        };

        public IObservable<Unit> InsertObject<T>(string key, T value, DateTimeOffset? absoluteExpiration = null) => Run(() =>
        {
            connection.InsertOrReplace(new CacheEntry
            {
                Key = key,
                TypeName = typeof(T).FullName,
                Value = JsonConvert.SerializeObject(value, typeof(T), Settings),
                CreatedAt = DateTimeOffset.UtcNow.UtcTicks,
                ExpiresAt = absoluteExpiration?.UtcTicks,
            });
            return Unit.Default;
        });

        public IObservable<Unit> InsertObject<T>(string key, T value, TimeSpan expiration) => InsertObject(key, value, DateTimeOffset.UtcNow + expiration);

        public IObservable<T> GetObject<T>(string key) => Run(() =>
        {
            var entry = Live(connection.Find<CacheEntry>(key));
            if (entry == null)
            {
                throw new KeyNotFoundException($"The given key '{key}' was not present in the cache.");
            }

            return Read<T>(entry);
        });

        public IObservable<IEnumerable<T>> GetAllObjects<T>() => Run(() =>
        {
            var typeName = typeof(T).FullName;
            return (IEnumerable<T>)connection.Table<CacheEntry>().Where(e => e.TypeName == typeName).ToList()
                .Where(e => Live(e) != null).Select(Read<T>).ToList();
        });

        public IObservable<DateTimeOffset?> GetObjectCreatedAt<T>(string key) => Run(() =>
        {
            var entry = Live(connection.Find<CacheEntry>(key));
            return entry == null ? (DateTimeOffset?)null : new DateTimeOffset(entry.CreatedAt, TimeSpan.Zero);
        });

        public IObservable<Unit> Invalidate(string key) => Run(() =>
        {
            connection.Delete<CacheEntry>(key);
            return Unit.Default;
        });

        public IObservable<Unit> InvalidateObjects<T>(IEnumerable<string> keys) => Run(() =>
        {
            foreach (var key in keys)
            {
                connection.Delete<CacheEntry>(key);
            }

            return Unit.Default;
        });

        public void Dispose() => connection.Dispose();

        private T Read<T>(CacheEntry entry) => (T)JsonConvert.DeserializeObject(entry.Value, typeof(T), Settings);

        private CacheEntry Live(CacheEntry entry)
        {
            if (entry?.ExpiresAt != null && entry.ExpiresAt < DateTimeOffset.UtcNow.UtcTicks)
            {
                connection.Delete<CacheEntry>(entry.Key);
                return null;
            }

            return entry;
        }

        // The work is done at once, as the real cache does; the answer (or the error) is handed to whoever subscribes.
        private static IObservable<TResult> Run<TResult>(Func<TResult> work)
        {
            try
            {
                return Observable.Return(work());
            }
            catch (Exception e)
            {
                return Observable.Throw<TResult>(e);
            }
        }
    }
}
