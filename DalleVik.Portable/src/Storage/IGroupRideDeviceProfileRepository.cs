/*
 * Storage for group ride device profiles, also a source for the synchronizer.
 */
using DalleVik.Portable.Models.GroupRide;

namespace DalleVik.Portable.Storage
{
    public interface IGroupRideDeviceProfileRepository : IRepository<GroupRideDeviceProfile>, Synchronizer2.ISynchronizableSource<GroupRideDeviceProfile>
    {
    }
}
