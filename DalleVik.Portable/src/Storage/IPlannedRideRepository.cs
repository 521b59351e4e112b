using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Storage
{
    /// <summary>
    /// Planned ride repository and synchronizable source that can also load a ride's position log
    /// as PositionDetail entries.
    /// </summary>
    public interface IPlannedRideRepository : IRepository<PlannedRide>, ISynchronizableSource<PlannedRide>, IWipeable
    {
        Task<List<PositionDetail>> GetPlannedRidePositionLogs(PlannedRide ride);
    }
}
