/*
 * A string-keyed parameter bag that can be enumerated as key-value pairs. GetValue returns one
 * value as T, GetValues returns a sequence, and TryGetValue returns whether a value was obtained.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    public interface IParameters : IEnumerable<KeyValuePair<string, object>>
    {
        int Count { get; }

        IEnumerable<string> Keys { get; }

        object this[string key] { get; }

        void Add(string key, object value);

        bool ContainsKey(string key);

        T GetValue<T>(string key);

        IEnumerable<T> GetValues<T>(string key);

        bool TryGetValue<T>(string key, out T value);
    }
}
