/*
 * Each GetDictionary call returns a new, unshared ConcurrentDictionaryAccessor.
 */
using DalleVik.Portable.Services;

namespace DalleVik.Droid.Services
{
    public class ConcurrencyCollectionFactory : IConcurrencyCollectionFactory
    {
        public IConcurrentDictionaryAccessor<K, T> GetDictionary<K, T>()
        {
            return new ConcurrentDictionaryAccessor<K, T>();
        }
    }
}
