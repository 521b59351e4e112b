using System.Threading.Tasks;

namespace DalleVik.Portable.Entities
{
    /// <summary>
    /// The first synchronizer's contract (waypoints, vehicles, rides at once); Synchronizer2.ISynchronizer is the later one.
    /// </summary>
    public interface ISynchronizer
    {
        bool IsSynching { get; }

        Task<bool> SynchronizeAll();
    }
}
