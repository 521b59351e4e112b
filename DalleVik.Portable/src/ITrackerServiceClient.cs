/*
 * Gets, puts or deletes the rider's group ride status on the server; get and put take a search
 * radius, which put makes optional.
 */
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models.Units;

namespace DalleVik.Portable
{
    public interface ITrackerServiceClient
    {
        Task<GroupRideStatus> Get(Distance radiusSearch, CancellationTokenSource tokenSource = null);
        Task<GroupRideStatus> Put(GroupRideStatus rider, Distance radiusSearch = default(Distance), CancellationTokenSource tokenSource = null);
        Task Delete(CancellationTokenSource tokenSource = null);
    }
}
