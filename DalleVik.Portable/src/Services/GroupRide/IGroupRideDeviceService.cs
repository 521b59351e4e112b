/*
 * Declares an asynchronous contract for reading devices together with their profiles and for
 * changing or removing those profiles, plus an event that hands subscribers a
 * GroupRideDeviceProfile.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Models.GroupRide;

namespace DalleVik.Portable.Services.GroupRide
{
    public interface IGroupRideDeviceService
    {
        event EventHandler<GroupRideDeviceProfile> OnGroupRideDeviceProfileUpdated;

        /// <summary>
        /// When callers omit doFullSync, it defaults to true.
        /// </summary>
        Task<IEnumerable<GroupRideDeviceWithProfile>> GetDevicesWithProfileAsync(bool doFullSync = true);
        Task<GroupRideDeviceWithProfile> GetDeviceWithProfileAsync(string deviceId);
        Task UpdateDeviceProfileAsync(GroupRideDeviceProfile deviceProfile);
        Task DeleteDeviceProfileAsync(GroupRideDeviceProfile deviceProfile);
        Task DeleteGroupSummaryAsync(Guid groupId);
    }
}
