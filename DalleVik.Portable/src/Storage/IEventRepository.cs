/*
 * Storage for events that also serves them to the synchronizer.
 */
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Storage
{
    public interface IEventRepository : IRepository<Event>, Synchronizer2.ISynchronizableSource<Event>
    {
    }
}
