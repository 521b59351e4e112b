/*
 * Reads and posts equipment telemetry over HTTP through the ServiceClientBase request helpers,
 * with both calls aimed at one path. A read sends the equipment id as a query string, expects a
 * JSON list and maps it to the caller's telemetry type. A publish wraps the telemetry in an
 * EquipmentTelemetryDto and posts it. Both calls catch exceptions and log only those that are not
 * network exceptions, so callers must read a null result or a quiet return as "no data" or "not
 * published".
 */
using System;
using System.Diagnostics;
using System.Linq;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs.TrailApi;
using Splat;

namespace DalleVik.Portable.Services.Equipments
{
    public class EquipmentTelemetryServiceClient : ServiceClientBase, IEquipmentTelemetryServiceClient
    {
        private const string ControllerNameGetLatest = "equipment/telemetry";
        /// <summary>
        /// Readonly and set to false here, and the constructor does not change it, so the
        /// Debug.WriteLine branches below stay off.
        /// </summary>
        private readonly bool showDebugInfo = false;

        public EquipmentTelemetryServiceClient(System.Net.Http.HttpClient httpClient, IAuthStateService authService) : base(httpClient, authService)
        {
        }

        /// <summary>
        /// Request failures never reach the caller; any exception gives null. Network exceptions
        /// are dropped silently and others are logged. Only the first item of the returned list is
        /// used.
        /// </summary>
        public async System.Threading.Tasks.Task<T> GetLatestTelemetry<T>(String equipmentId, System.Threading.CancellationTokenSource token = null) where T : class, IConnectedTelemetry
        {
            if (showDebugInfo)
            {
                Debug.WriteLine("Get telemetry from service is open for Equipment '" + equipmentId + "'");
            }

            // T is a class, so this starts as null and stays null for an empty body, a null
            // payload, an empty list or any caught exception.
            T retVal = default;

            QueryStringCollection collection = new QueryStringCollection
            {
                ["equipmentId"] = equipmentId
            };
            try
            {
                using (var response = await MakeGetRequest(ControllerNameGetLatest, token, queryString: collection))
                {
                    response.EnsureSuccessStatusCode();
                    if (HasContent(response))
                    {
                        var telemetry = await response.DeserializeResponse<System.Collections.Generic.IEnumerable<T>>();
                        if (telemetry != null)
                        {
                            retVal = telemetry.FirstOrDefault();
                        }
                    }
                    else
                    {
                        // An empty body is not treated as a failure: it is logged at Info level
                        // and null is returned.
                        this.Log().Info($"No response content: {this}.GetAsync<{typeof(T)}>({equipmentId})");
                    }
                }
            }
            catch (Exception e)
            {
                if (!e.IsNetworkException())
                {
                    this.Log().Error(e, $"Failed to retrieve telemetry data for equipment ({equipmentId}).");
                }
            }
            return retVal;
        }

        /// <summary>
        /// The equipment is used only for its Guid in log text; the posted payload is built from
        /// the telemetry alone.
        /// </summary>
        public async System.Threading.Tasks.Task PublishTelemetry(Equipment equipment, IConnectedTelemetry telemetry, System.Threading.CancellationTokenSource token)
        {
            if (showDebugInfo)
            {
                Debug.WriteLine("Publish telemetry is open for Equipment '" + equipment.Guid + "'");
            }

            // Null telemetry, or telemetry with no values, is not sent.
            if (telemetry == null || !telemetry.Values.Any())
            {
                return;
            }

            // The DTO is built before the try block, so an exception from its constructor reaches
            // the caller instead of being caught and logged.
            EquipmentTelemetryDto telemetryObj = new EquipmentTelemetryDto(telemetry);
            try
            {
                // The POST uses the same path as the latest-telemetry GET.
                using (System.Net.Http.HttpResponseMessage httpResponse = await MakePostRequest(ControllerNameGetLatest, telemetryObj, token))
                {
                    // A non-success status throws here and is caught below, so the caller never
                    // sees a failed publish.
                    httpResponse.EnsureSuccessStatusCode();
                    return;
                }
            }
            catch (Exception e)
            {
                if (!e.IsNetworkException())
                {
                    this.Log().Error(e, $"Failed to post telemetry data for equipment ({equipment.Guid}).");
                }
            }
        }
    }
}
