namespace DalleVik.Portable.Service
{
    using DalleVik.Portable.Models;
    using DalleVik.Portable.Models.Units;
    using DalleVik.Portable.Services;
    using DalleVik.Portable.Storage;
    using Splat;
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    //
    // Summary:
    //     Service for managing vehicle maintenance data and operations.
    public class MaintenanceService : IMaintenanceService, IEnableLogger
    {
        private const int ExpirationDurationInMinutes = 5;

        private readonly IMaintenanceServiceClient maintenanceServiceClient;
        private readonly IInMemoryDataCache<MaintenanceSchedule> maintenanceScheduleCache;
        private readonly bool showDebugInfo = false;

        //
        // Summary:
        //     Initializes a new instance of the MaintenanceService class.
        public MaintenanceService(
            IMaintenanceServiceClient maintServiceClient,
            IInMemoryDataCache<MaintenanceSchedule> maintenanceScheduleCache)
        {
            this.maintenanceServiceClient = maintServiceClient;
            this.maintenanceScheduleCache = maintenanceScheduleCache
                ?? throw new ArgumentNullException(nameof(maintenanceScheduleCache));

            // Set on the injected instance, so other holders of the same cache share the
            // five-minute expiration.
            maintenanceScheduleCache.Expiration = TimeSpan.FromMinutes(ExpirationDurationInMinutes);
        }

        public async Task MarkIntervalAsSkippedAsync(Guid vehicleId, string intervalKey, int? odometerMeters, int? engineHours, CancellationToken cancellationToken = default)
        {
            // Checked before any call, so an empty key never reaches the client.
            if (string.IsNullOrEmpty(intervalKey))
            {
                throw new ArgumentException($"{nameof(intervalKey)} cannot be null or empty");
            }

            // The cache is cleared only after the PATCH returns. If it throws, the cached schedule
            // stays.
            await this.maintenanceServiceClient.PatchIntervalAsync(vehicleId, intervalKey, "Skipped", null, odometerMeters, engineHours, cancellationToken);

            // Refresh data after user made a change
            this.InvalidateCache(vehicleId);
        }

        public async Task MarkIntervalAsCompletedAsync(Guid vehicleId, string intervalKey, Guid? logID, int? odometerMeters, int? engineHours, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(intervalKey))
            {
                throw new ArgumentException($"{nameof(intervalKey)} cannot be null or empty");
            }

            await this.maintenanceServiceClient.PatchIntervalAsync(vehicleId, intervalKey, "Completed", logID, odometerMeters, engineHours, cancellationToken);

            // Refresh data after user made a change
            this.InvalidateCache(vehicleId);
        }

        public async Task<MaintenanceSchedule> GetMaintenanceScheduleAsync(
            Vehicle vehicle,
            bool includeDetail,
            int? pageNumber = null,
            int? pageSize = null,
            CancellationToken cancellationToken = default,
            bool forceRefresh = false)
        {
            if (vehicle is null)
            {
                return null;
            }

            MaintenanceSchedule data = null;

            // The key holds the detail and page settings with the vehicle, so a schedule fetched
            // for one request is not returned for another.
            var cacheKey = $"{vehicle.GuidKey}/{includeDetail}/{pageNumber}/{pageSize}";

            // The non-short-circuit | evaluates ContainsKey even when forceRefresh is set; the
            // result matches ||.
            if (!this.maintenanceScheduleCache.ContainsKey(cacheKey) | forceRefresh)
            {
                // Missing telemetry counts as 0 km. The cast drops fractions: 12.3456 km is
                // 12345.6 m, sent as 12345.
                Distance odometer = ExtractOdometer(vehicle);

                data = await this.maintenanceServiceClient.GetMaintenanceScheduleAsync(
                    vehicle.Guid,
                    includeDetail,
                    (int)odometer.Meters,
                    pageNumber,
                    pageSize,
                    cancellationToken);

                // A null response is passed to the cache too.
                this.maintenanceScheduleCache.Store(cacheKey, data);
            }
            else
            {
                // return response from cache
                data = this.maintenanceScheduleCache.Retrieve(cacheKey);
            }
            
            return data;
        }

        public async Task<CurrentServiceInterval> GetCurrentServiceIntervalAsync(Vehicle vehicle, CancellationToken cancellationToken = default)
        {
            if (vehicle == null)
            {
                return null;
            }

            Distance odometer = ExtractOdometer(vehicle);
            return await this.GetCurrentServiceIntervalAsync(vehicle.Guid, (int)odometer.Meters, cancellationToken);
        }

        /// <summary>
        /// Any missing link in the chain yields zero. The value is taken as kilometres.
        /// </summary>
        public Distance ExtractOdometer(Vehicle vehicle) =>
            Distance.InKilometers(vehicle?.ConnectedVehicleData?.Telemetry?.Odometer?.Value ?? 0D);

        public string GetCurrentIntervalKey(MaintenanceSchedule maintenanceSchedule)
        {
            try
            {
                if (maintenanceSchedule is null)
                {
                    return null;
                }

                // Order of preference is the schedule's own key, then the first InProgress
                // interval, then the first Overdue one, then the first non-Completed interval
                // after the last Completed one. States compare ignoring case.
                if (!string.IsNullOrEmpty(maintenanceSchedule.CurrentIntervalKey))
                {
                    return maintenanceSchedule.CurrentIntervalKey;
                }

                var isIntervalsNotEmpty = maintenanceSchedule.Intervals?.Any();
                if (isIntervalsNotEmpty == true)
                {
                    ServiceInterval serviceInterval = maintenanceSchedule.Intervals.FirstOrDefault(i => string.Compare(i.IntervalState, "InProgress", StringComparison.InvariantCultureIgnoreCase) == 0);
                    if (!string.IsNullOrEmpty(serviceInterval?.IntervalKey))
                    {
                        return serviceInterval.IntervalKey;
                    }

                    serviceInterval = maintenanceSchedule.Intervals.FirstOrDefault(i => string.Compare(i.IntervalState, "Overdue", StringComparison.InvariantCultureIgnoreCase) == 0);
                    if (!string.IsNullOrEmpty(serviceInterval?.IntervalKey))
                    {
                        return serviceInterval.IntervalKey;
                    }

                    // If there is data but no InProgress or Overdue, identify last maintenance and return next one
                    serviceInterval = maintenanceSchedule.Intervals.LastOrDefault(i => string.Compare(i.IntervalState, "Completed", StringComparison.InvariantCultureIgnoreCase) == 0);
                    if (!string.IsNullOrEmpty(serviceInterval?.IntervalKey))
                    {
                        var index = maintenanceSchedule.Intervals.IndexOf(serviceInterval);
                        // Skip(index) keeps the Completed interval itself, which the state test
                        // then passes over. Example: Completed, Completed, Upcoming gives the
                        // third key; Completed, Upcoming, Completed, Upcoming gives the fourth.
                        var lastIntervalCustomButtonData = maintenanceSchedule.Intervals.Skip(index).FirstOrDefault(i => string.Compare(i.IntervalState, "Completed", StringComparison.InvariantCultureIgnoreCase) != 0);
                        if (lastIntervalCustomButtonData != null)
                        {
                            // Unlike the earlier branches, this key is returned even if it is null
                            // or empty.
                            return lastIntervalCustomButtonData.IntervalKey;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and end as null, the same as a schedule with no current
                // interval.
                this.Log().Error(e, "MaintentanceService GetCurrentIntervalKey");
            }

            return null;
        }

        public async Task<ServiceInterval> GetMaintenanceIntervalAsync(
            Guid vehicleId,
            string intervalKey,
            bool includeTasks,
            CancellationToken cancellationToken = default) =>
            await this.maintenanceServiceClient.GetMaintenanceIntervalAsync(vehicleId, intervalKey, includeTasks, cancellationToken);

        private async Task<MaintenanceSchedule> GetMaintenanceScheduleAsync(
            Guid vehicleId,
            bool includeDetail,
            int odometerMeters,
            int? pageNumber = null,
            int? pageSize = null,
            CancellationToken cancellationToken = default) =>
            await this.maintenanceServiceClient.GetMaintenanceScheduleAsync(vehicleId, includeDetail, odometerMeters, pageNumber, pageSize, cancellationToken);

        private async Task<CurrentServiceInterval> GetCurrentServiceIntervalAsync(Guid vehicleId, int odometerMeters, CancellationToken cancellationToken = default) =>
            await this.maintenanceServiceClient.GetCurrentServiceIntervalAsync(vehicleId, odometerMeters, cancellationToken);

        private void InvalidateCache(Guid vehicleId)
        {
            // The vehicle's schedules are stored under keys that add each request's detail and
            // page settings, and the cache cannot list its keys, so every stored schedule is
            // removed.
            this.maintenanceScheduleCache.Clear();
        }
    }
}
