/*
 * Remote maintenance contract keyed by vehicle Guid; where IMaintenanceService has separate
 * complete and skip calls, this client has one PatchIntervalAsync taking the interval state as a
 * string, and reads accept an optional odometer in meters.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public interface IMaintenanceServiceClient
    {
        Task PatchIntervalAsync(Guid vehicleId, string intervalKey, string intervalState, Guid? logID = null, int? odometerMeters = null, int? engeinHours = null, CancellationToken cancellationToken = default);
        Task<CurrentServiceInterval> GetCurrentServiceIntervalAsync(Guid vehicleId, int? odometerMeters = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Paging is optional: pageNumber and pageSize default to null.
        /// </summary>
        Task<MaintenanceSchedule> GetMaintenanceScheduleAsync(Guid vehicleId, bool includeAllDetail, int? odometerMeters = null, int? pageNumber = null, int? pageSize = null, CancellationToken cancellationToken = default);
        Task<ServiceInterval> GetMaintenanceIntervalAsync(Guid vehicleId, string intervalKey, bool includeTasks, CancellationToken cancellationToken = default);
    }
}
