/*
 * Storage for collections that also serves them to the synchronizer.
 */
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Storage
{
    public interface ICollectionRepository : IRepository<Collection>, Synchronizer2.ISynchronizableSource<Collection>
    {
    }
}
