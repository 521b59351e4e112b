/*
 * Storage for group ride devices, also a source for the synchronizer.
 */
using DalleVik.Portable.Models.GroupRide;

namespace DalleVik.Portable.Storage
{
    public interface IGroupRideDeviceRepository : IRepository<GroupRideDevice>, Synchronizer2.ISynchronizableSource<GroupRideDevice>
    {
    }
}
