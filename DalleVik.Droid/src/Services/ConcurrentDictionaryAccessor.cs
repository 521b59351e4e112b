/*
 * Wraps a thread-safe ConcurrentDictionary behind the portable accessor interface and turns
 * exceptions into default results. Each write or remove breaks into an attached debugger and then
 * returns default(T) or false, so a failure looks the same as a stored default value.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using DalleVik.Portable.Services;

namespace DalleVik.Droid.Services
{
    public class ConcurrentDictionaryAccessor<K, T> : IConcurrentDictionaryAccessor<K, T>
    {
        private ConcurrentDictionary<K, T> dictionary;

        public ConcurrentDictionaryAccessor()
        {
            dictionary = new ConcurrentDictionary<K, T>();
        }

        public T AddOrUpdate(K key, T item, Func<K, T, T> func)
        {
            try
            {
                // Returns the value stored after the call: item for a new key, or func(key,
                // existingValue) for an existing key. A null key throws inside the call and ends
                // in default(T).
                return dictionary.AddOrUpdate(key, item, func);
            }
            catch (Exception)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();

                return default(T);
            }
        }
        public T AddOrReplace(K key, T item)
        {
            try
            {
                // The update delegate ignores the old value, so the key always ends up holding
                // item.
                return dictionary.AddOrUpdate(key, item, (k, v) => item);
            }
            catch (Exception)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();

                return default(T);
            }
        }

        public IDictionary<K, T> Dictionary
        {
            get
            {
                // Exposes the live dictionary, so writes made through it skip the exception
                // handling here.
                return dictionary;
            }
        }

        public bool TryRemove(K key)
        {
            try
            {
                    T temp = default(T);

                    return dictionary.TryRemove(key, out temp);
                }
            catch (Exception)
            {
                    if (Debugger.IsAttached)
                        Debugger.Break();

                    return false;
                }
        }

        public bool TryRemove(K key, out T temp)
        {
            try
            {
                return dictionary.TryRemove(key, out temp);
            }
            catch (Exception)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();

                temp = default(T);
                return false;
            }
        }

        public T FindItem(K key)
        {
            try
            {
                // ContainsKey and the indexer are two separate steps. If another thread removes
                // the key between them, the indexer throws and the catch returns default(T), as
                // for a missing key.
                if (dictionary.ContainsKey(key))
                    return dictionary[key];
                else
                    return default(T);
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}
