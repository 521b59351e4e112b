/*
 * Two plain repositories for group messages and message rooms. All storage, caching and change
 * events come from the Repository base; these classes only bind its model type.
 */
using Akavache;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models.GroupRide;

namespace DalleVik.Portable.Storage
{
    public class GroupMessageRepository : Repository<GroupMessage>
    {
        public GroupMessageRepository(IBlobCache blobCache, IEventHub eventHub, IInMemoryDataCache<GroupMessage> inMemoryDataCache)
            : base(blobCache, eventHub, inMemoryDataCache)
        {
        }
    }

    public class GroupMessageRoomRepository : Repository<GroupMessageRoom>
    {
        public GroupMessageRoomRepository(IBlobCache blobCache, IEventHub eventHub, IInMemoryDataCache<GroupMessageRoom> inMemoryDataCache)
            : base(blobCache, eventHub, inMemoryDataCache)
        {
        }
    }
}
