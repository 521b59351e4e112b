/*
 * Declares the remote client for group ride device profiles. It extends
 * ISynchronizableSource<GroupRideDeviceProfile> with delete, list, post, put and lookup calls, and
 * each takes an optional CancellationTokenSource.
 */
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.Synchronizer2;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services.GroupRide
{
    public interface IGroupRideDeviceProfileServiceClient : ISynchronizableSource<GroupRideDeviceProfile>
	{
        Task DeleteDeviceProfileAsync(GroupRideDeviceProfile deviceProfile, CancellationTokenSource token = null);
        /// <summary>
        /// receivedAfter defaults to null and includeDeleted defaults to true. The results come
        /// back as a single GroupRideDeviceProfileList.
        /// </summary>
        Task<GroupRideDeviceProfileList> GetDeviceProfilesAsync(DateTime? receivedAfter = null, bool includeDeleted = true, CancellationTokenSource token = null);

        Task PostDeviceProfileAsync(GroupRideDeviceProfile deviceProfile, CancellationTokenSource token = null);

        Task PutDeviceProfileAsync(GroupRideDeviceProfile deviceProfile, CancellationTokenSource token = null);

        /// <summary>
        /// Looks up a profile by device id, while the next method looks one up by profile id; both
        /// ids are strings.
        /// </summary>
        Task<GroupRideDeviceProfile> GetDeviceProfileByDeviceIdAsync(string deviceId, CancellationTokenSource token = null);

        Task<GroupRideDeviceProfile> GetDeviceProfileByIdAsync(string id, CancellationTokenSource token= null);


    }
}
