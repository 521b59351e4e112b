/*
 * Stores and retrieves BluetoothEventInfo records through the shared Repository base, passing in
 * the blob cache, event hub and in-memory cache.
 */
using Akavache;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Storage
{
    public class BluetoothEventRepository : Repository<BluetoothEventInfo>
    {
        public BluetoothEventRepository(IBlobCache blobCache, IEventHub eventHub, IInMemoryDataCache<BluetoothEventInfo> inMemoryDataCache) : base(blobCache, eventHub, inMemoryDataCache)
        {
        }
    }
}
