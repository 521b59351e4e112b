/*
 * Storage for group summaries, also a source for the synchronizer.
 */
using DalleVik.Portable.Models.GroupRide;

namespace DalleVik.Portable.Storage
{
    public interface IGroupSummaryRepository : IRepository<GroupSummary>, Synchronizer2.ISynchronizableSource<GroupSummary>
    {
    }
}
