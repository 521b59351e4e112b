/*
 * Contract for vehicle maintenance schedules: read the schedule, the current interval or one
 * interval by key, and mark an interval completed or skipped with optional odometer and engine
 * hour readings.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Units;

namespace DalleVik.Portable.Services
{
    public interface IMaintenanceService
    {
        /// <summary>
        /// Unlike skipping, completion can also carry an optional log ID.
        /// </summary>
        Task MarkIntervalAsCompletedAsync(Guid vehicleId, string intervalKey, Guid? logID, int? odometerMeters, int? engineHours, CancellationToken cancellationToken = default);
        Task MarkIntervalAsSkippedAsync(Guid vehicleId, string intervalKey, int? odometerMeters, int? engineHours, CancellationToken cancellationToken = default);
        /// <summary>
        /// forceRefresh comes after the cancellation token, so a positional call must supply the
        /// token first; named arguments avoid this.
        /// </summary>
        Task<MaintenanceSchedule> GetMaintenanceScheduleAsync(Vehicle vehicle, bool includeAllDetail, int? pageNumber = null, int? pageSize = null, CancellationToken cancellationToken = default, bool forceRefresh = false);
        Task<CurrentServiceInterval> GetCurrentServiceIntervalAsync(Vehicle vehicle, CancellationToken cancellationToken = default);
        Task<ServiceInterval> GetMaintenanceIntervalAsync(Guid vehicleId, string intervalKey, bool includeTasks, CancellationToken cancellationToken = default);
        /// <summary>
        /// ExtractOdometer and GetCurrentIntervalKey are synchronous and work from a vehicle or
        /// schedule already in hand.
        /// </summary>
        Distance ExtractOdometer(Vehicle vehicle);
        string GetCurrentIntervalKey(MaintenanceSchedule maintenanceSchedule);
    }
}
