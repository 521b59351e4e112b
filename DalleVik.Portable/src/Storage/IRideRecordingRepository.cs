using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Storage
{
    /// <summary>
    /// Ride recording repository and synchronizable source, with lookup of the most recent
    /// incomplete ride, deletion of a ride together with its files, and position logs.
    /// </summary>
    public interface IRideRecordingRepository : IRepository<RideRecording>, ISynchronizableSource<RideRecording>, IWipeable
    {
        Task<RideRecording> GetMostRecentIncompleteRide();
        Task DeleteRideAndFiles(RideRecording ride, bool softDelete = true);
        Task<List<PositionDetail>> GetRidePositionLogs(RideRecording ride);
    }
}
