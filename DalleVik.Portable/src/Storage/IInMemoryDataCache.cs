using System;
using System.Collections.Generic;

namespace DalleVik.Portable.Storage
{
    /// <summary>
    /// Cache for storing data in memory in memory.
    /// Simplified design from ILocalDataCache, focused on 
    /// strict model segregation.
    /// </summary>
    public interface IInMemoryDataCache<T> : IWipeable
    {
        T Retrieve(string key);
        IEnumerable<T> RetrieveAll();
        void Store(string key, T value);
        bool ContainsKey(string key);
        void Remove(string key);
        /// <summary>
        /// How long a stored value stays valid.
        /// </summary>
        TimeSpan Expiration { get; set; }
        void Clear();
    }
}
