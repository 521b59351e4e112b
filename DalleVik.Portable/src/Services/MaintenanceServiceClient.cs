/*
 * Calls a vehicle maintenance-schedule HTTP API through the request helpers of ServiceClientBase,
 * against a base URI read from AppConfig. Each public method builds a path under the
 * maintenance-schedules route for one vehicle, adds query parameters, sends the request, requires
 * a success status and, for reads, deserializes the body. Failures inside the request are caught
 * in each method: those that IsNetworkException flags are dropped silently, others are logged as
 * warnings, and the caller gets null (or a completed task for the patch) instead of an exception.
 * Every call passes the caller's token through CreateLinkedCTS.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle;
using Splat;

namespace DalleVik.Portable.Services
{
    public class MaintenanceServiceClient : ServiceClientBase, IMaintenanceServiceClient, IEnableLogger
    {
        private const string BaseControllerName = "/api/v4";
        private const string MaintenanceScheduleControllerName = "/api/v4/maintenance-schedules";

        /// <summary>
        /// Builds a new Uri from AppConfig on every read rather than caching one.
        /// </summary>
        protected override Uri BaseUri => new Uri(AppConfig.MaintApiBaseUrl);

        public MaintenanceServiceClient(HttpClient httpClient, IAuthStateService authService)
            : base(httpClient, authService)
        {
        }

        /// <summary>
        /// Updates the state of one interval and records when it was dismissed, with optional
        /// engine hours, odometer and log id taken from the arguments.
        /// </summary>
        public async Task PatchIntervalAsync(Guid vehicleId, string intervalKey, string intervalState, Guid? logID = null, int? odometerMeters = null, int? engineHours = null, CancellationToken cancellationToken = default)
        {
            // Both checks run before the try block, so these ArgumentExceptions reach the caller
            // while request failures do not.
            if (string.IsNullOrEmpty(intervalKey))
            {
                throw new ArgumentException("intervalKey cannot be null or empty.", nameof(intervalKey));
            }

            if (string.IsNullOrEmpty(intervalState))
            {
                throw new ArgumentException("intervalState cannot be null or empty.", nameof(intervalState));
            }

            try
            {
                // For example, key "oil" gives
                // "/api/v4/maintenance-schedules/{vehicleId}/intervals/oil", with the Guid in its
                // default hyphenated form.
                var url = $"{MaintenanceScheduleControllerName}/{vehicleId}/intervals/{intervalKey}";

                var parameters = new MaintIntervalUpdateParameters()
                {
                    IntervalState = intervalState,
                    DismissedDate = DateTime.UtcNow,
                    DismissedAtHours = engineHours,
                    DismissedAtOdometerMeters = odometerMeters,
                    RideReadyLogId = logID
                };

                using (var rr = await MakePatchRequest(url, parameters, CreateLinkedCTS(cancellationToken)))
                {
                    // A non-success status throws here and lands in the catch below, so the caller
                    // cannot tell a rejected patch from a successful one.
                    rr.EnsureSuccessStatusCode();
                }
            }
            catch (Exception ex)
            {
                if (!ex.IsNetworkException())
                {
                    LogHost.Log(this).Warn(ex, $"Failed to patch ServiceInterval to service: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Returns the interval current for the vehicle, optionally judged at a given odometer
        /// reading; null on any caught failure or an empty body.
        /// </summary>
        public async Task<CurrentServiceInterval> GetCurrentServiceIntervalAsync(Guid vehicleId, int? odometerMeters = null, CancellationToken cancellationToken = default)
        {
            var queryParams = new QueryStringCollection();

            if (odometerMeters.HasValue)
            {
                queryParams["odometerMeters"] = odometerMeters.Value.ToString();
            }

            try
            {
                var url = $"{MaintenanceScheduleControllerName}/{vehicleId}/intervals/current";

                using (var response = await MakeGetRequest(url, CreateLinkedCTS(cancellationToken), queryParams))
                {
                    response.EnsureSuccessStatusCode();

                    // When HasContent is false the using block ends and the method falls through
                    // to return null.
                    if (HasContent(response))
                    {
                        var content = await response.Content.ReadAsStringAsync();

                        return await response.DeserializeResponse<CurrentServiceInterval>();
                    }
                }
            }
            catch (Exception ex)
            {
                if (!ex.IsNetworkException())
                {
                    LogHost.Log(this).Warn(ex, $"Failed to retrieve current interval from service: {ex.Message}");
                }
            }

            return null;
        }

        /// <summary>
        /// Reads a vehicle's schedule, either complete or limited to current tasks, with optional
        /// paging and odometer.
        /// </summary>
        public async Task<MaintenanceSchedule> GetMaintenanceScheduleAsync(Guid vehicleId, bool includeDetail, int? odometerMeters = null,
                                                                           int? pageNumber = null, int? pageSize = null,
                                                                           CancellationToken cancellationToken = default)
        {
            var queryParams = new QueryStringCollection();
            queryParams["detailType"] = includeDetail ? "Complete" : "CurrentTasksOnly";

            // Paging is sent only when at least one value is given; the other takes a default, so
            // pageSize 25 alone sends page=0 and pageSize=25.
            if (pageNumber.HasValue || pageSize.HasValue)
            {
                queryParams["page"] = pageNumber.HasValue ? pageNumber.Value.ToString() : "0";
                queryParams["pageSize"] = pageSize.HasValue ? pageSize.Value.ToString() : "10";
            }

            if (odometerMeters.HasValue)
            {
                queryParams["odometerMeters"] = odometerMeters.Value.ToString();
            }

            try
            {
                var url = $"{MaintenanceScheduleControllerName}/{vehicleId}";

                using (var response = await MakeGetRequest(url, CreateLinkedCTS(cancellationToken), queryParams))
                {
                    response.EnsureSuccessStatusCode();

                    if (HasContent(response))
                    {
                        var content = await response.Content.ReadAsStringAsync();

                        return await response.DeserializeResponse<MaintenanceSchedule>();
                    }
                }
            }
            catch (Exception ex)
            {
                if (!ex.IsNetworkException())
                {
                    LogHost.Log(this).Warn(ex, $"Failed to retrieve intervals from service: {ex.Message}");
                }
            }

            return null;
        }

        /// <summary>
        /// Reads one interval by key, with its tasks when includeTasks is set.
        /// </summary>
        public async Task<ServiceInterval> GetMaintenanceIntervalAsync(Guid vehicleId, string intervalKey, bool includeTasks, CancellationToken cancellationToken = default)
        {
            try
            {
                var queryParams = new QueryStringCollection();
                // bool.ToString yields "True" or "False", capitalized, in the query string.
                queryParams["includeTasks"] = includeTasks.ToString();

                var url = $"{MaintenanceScheduleControllerName}/{vehicleId}/intervals/{intervalKey}";

                using (var response = await MakeGetRequest(url, CreateLinkedCTS(cancellationToken), queryParams))
                {
                    response.EnsureSuccessStatusCode();

                    if (HasContent(response))
                    {
                        return await response.DeserializeResponse<ServiceInterval>();
                    }
                }
            }
            catch (Exception ex)
            {
                if (!ex.IsNetworkException())
                {
                    LogHost.Log(this).Warn(ex, $"Failed to retrieve intervals from service: {ex.Message}");
                }
            }

            return null;
        }

        /// <summary>
        /// CancellationToken.None equals the default token, so a caller who passes no token gives
        /// the base helpers null instead of a linked source.
        /// </summary>
        private CancellationTokenSource CreateLinkedCTS(CancellationToken cancellationToken)
        {
            return cancellationToken == default(CancellationToken) ? null : CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        }
    }
}
