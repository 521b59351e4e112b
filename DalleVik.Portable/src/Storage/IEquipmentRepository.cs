using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Storage
{
    /// <summary>
    /// Equipment repository and synchronizable source, with an extra lookup of equipment by device
    /// UUID string.
    /// </summary>
    public interface IEquipmentRepository : IRepository<Equipment>, ISynchronizableSource<Equipment>, IWipeable
    {
        Task<Equipment> FindByDeviceUuid(string deviceUuid);
    }
}
