/*
 * Gets the rider profile, with forceUpdate defaulting to false, and sends an updated profile.
 */
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable
{
    public interface IRiderProfileServiceClient
    {
        Task<RiderProfile> GetRiderProfile(bool forceUpdate = false);
        Task UpdateRiderProfile(RiderProfile profile, CancellationTokenSource tokenSource = null);
    }
}
