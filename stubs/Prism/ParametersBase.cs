// Stand-in for Prism.Common.ParametersBase: an ordered list of named values with typed reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Common
{
    public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object>>
    {
        readonly List<KeyValuePair<string, object>> entries = new List<KeyValuePair<string, object>>();

        /// <summary>
        /// This stub has only the empty constructor. Prism's ParametersBase also has one that fills
        /// the list by parsing a query string.
        /// </summary>
        protected ParametersBase()
        {
        }

        public object this[string key] => entries.FirstOrDefault(e => e.Key == key).Value;

        public int Count => entries.Count;

        public IEnumerable<string> Keys => entries.Select(e => e.Key);

        public void Add(string key, object value) => entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => entries.Any(e => e.Key == key);

        public T GetValue<T>(string key) => TryGetValue(key, out T value) ? value : default;

        public IEnumerable<T> GetValues<T>(string key) => entries.Where(e => e.Key == key).Select(e => Convert<T>(e.Value)).ToList();

        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var e in entries)
            {
                if (e.Key == key)
                {
                    value = Convert<T>(e.Value);
                    return true;
                }
            }
            value = default;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        static T Convert<T>(object value)
        {
            if (value == null)
                return default;
            if (value is T t)
                return t;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum)
                return (T)Enum.Parse(type, value.ToString());
            return (T)System.Convert.ChangeType(value, type);
        }
    }
}
