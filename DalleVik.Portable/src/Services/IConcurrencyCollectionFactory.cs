/*
 * Hands out typed accessors over a dictionary keyed by K. Each accessor offers add-or-update
 * through a caller function, add-or-replace, removal with or without the removed value, and lookup
 * by key.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Services
{
    public interface IConcurrencyCollectionFactory
    {
        IConcurrentDictionaryAccessor<K, T> GetDictionary<K, T>();
    }

    public interface IConcurrentDictionaryAccessor<K, T>
    {
        IDictionary<K, T> Dictionary { get; }

        T AddOrUpdate(K key, T item, System.Func<K, T, T> func);

        T AddOrReplace(K key, T item);

        bool TryRemove(K key);

        bool TryRemove(K key, out T temp);

        T FindItem(K key);
    }
}
