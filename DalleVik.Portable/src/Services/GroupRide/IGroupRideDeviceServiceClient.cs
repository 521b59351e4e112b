/*
 * Contract for a source of group ride devices that can be fetched, optionally only those reported
 * since a given time, and synchronized through ISynchronizableSource.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Services.GroupRide
{
    public interface IGroupRideDeviceServiceClient : ISynchronizableSource<GroupRideDevice>
    {
        Task<IEnumerable<GroupRideDevice>> GetDevicesAsync(DateTime? reportedSince = null, CancellationTokenSource token = null);
    }
}
