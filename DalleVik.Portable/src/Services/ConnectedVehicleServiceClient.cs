/*
 * Wraps HTTP calls to the connected-vehicle backend: connected status and eligibility lookups,
 * latest and historical vehicle locations, a multi-vehicle location batch, and firmware operation
 * inventory. Each method builds a route, query string or JSON body and sends it through the base
 * class's MakeGetRequest or MakePostRequest. It then calls EnsureSuccessStatusCode so a
 * non-success status becomes an exception, checks HasContent, and deserializes the body, mapping
 * location DTOs to models with ToModel. Most methods catch every exception, log a warning and
 * return null or an empty collection; the time-window history overload has no catch, so its
 * failures reach the caller. The count-based location overload delegates to the request-object
 * overload, and the history overload pages by calling itself.
 */
using Newtonsoft.Json;
using Polly;
using Polly.Contrib.WaitAndRetry;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle;
using DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.DeviceManagement;
using DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.VehicleLocation;

namespace DalleVik.Portable.Services
{
    public class ConnectedVehicleServiceClient : ServiceClientBase, IConnectedVehicleServiceClient, IEnableLogger
    {
        private const string BaseRoute = "api/v1";
        private const string LocationRoute = "api/v1/Location";
        private const string LocationHistoryRoute = "api/v1/Location/location-history";
        private const string OperationRoute = "api/v1/DeviceManagement/ota/";
        private const string LocationMultipleVehiclesRoute = "api/v1/Location/multiple-vehicles";
        private const string DeviceManagementRoute = "api/v1/DeviceManagement/connected-devices/list";
        private const string ConnectedEligibilityRoute = "api/v1/DeviceManagement/connected-devices/status";
        /// <summary>
        /// Page size sent to the history endpoint when the caller passes no size, and always used
        /// by the recursive page calls.
        /// </summary>
        private const int MaxLocationHistorySize = 17280;

        /// <summary>
        /// A new Uri is built from AppConfig each time the property is read.
        /// </summary>
        protected override Uri BaseUri => new(AppConfig.ConnectedVehicleApiBaseUrl);

        public ConnectedVehicleServiceClient(HttpClient httpClient, IAuthStateService authService)
            : base(httpClient, authService)
        {
        }

        /// <summary>
        /// Given a list of VIN strings, returns their connected status from the backend 
        /// </summary>
        public async Task<List<ConnectedDeviceResponse>> GetVehiclesConnectedStatus(List<string> vins)
        {
            // A null list skips the request and returns null, while an empty list is still posted.
            if (vins != null)
            {
                // Blank and whitespace VINs are dropped before posting; if every entry is blank,
                // an empty list is sent.
                List<string> filteredVins = vins.Where(vin => !string.IsNullOrWhiteSpace(vin)).ToList();

                try
                {
                    using HttpResponseMessage response = await MakePostRequest(DeviceManagementRoute, filteredVins);
                    // A non-success status throws here and lands in the catch below, so the caller
                    // sees null rather than an error.
                    response.EnsureSuccessStatusCode();

                    if (HasContent(response))
                    {
                        List<ConnectedDeviceResponse> connectedStatus = await response.DeserializeResponse<List<ConnectedDeviceResponse>>();
                        if (connectedStatus != null)
                        {
                            return connectedStatus;
                        }
                    }
                }
                catch (Exception e)
                {
                    LogHost.Log(this).Warn("Failed to retrieve vehicle connected status: " + e.Message);
                }
            }

            // Null covers a null input, any failure, an empty body and a body that deserializes to
            // null alike.
            return null;
        }

        public async Task<ConnectedDeviceResponse?> GetVehicleEligibilityStatus(string? vin, string modelId)
        {
            try
            {
                using HttpResponseMessage response = await MakeGetRequest($"{ConnectedEligibilityRoute}?vin={vin}&modelId={modelId}");
                response.EnsureSuccessStatusCode();

                if (HasContent(response))
                {
                    ConnectedDeviceResponse connectedEligibility = await response.DeserializeResponse<ConnectedDeviceResponse>();
                    if (connectedEligibility != null)
                    {
                        return connectedEligibility;
                    }
                }
            }
            catch (Exception e)
            {
                LogHost.Log(this).Warn($"Failed to retrieve vehicle connected status for vin '{vin}', modelId '{modelId}': {e.Message}");
            }

            return null;
        }
        
        /// <summary>
        /// Retrieves the most recent locations for a specified vehicle
        /// </summary>
        public async Task<List<ConnectedVehicleLocation>> GetVehicleLocations(string vin, int count = 1, DateTime? since = null, bool? cached = null)
        {
            // Stays empty if anything fails, so callers always get a list, never null.
            List<ConnectedVehicleLocation> result = new();

            try
            {
                ConnectedVehicleLocationRequest locationRequest = new()
                {
                    Vin = vin,
                    Count = count,
                    Since = since
                };

                // Cached is only assigned when given; otherwise the request object's own initial
                // value is sent.
                if (cached.HasValue)
                {
                    locationRequest.Cached = cached.Value;
                }

                // The request overload already catches HTTP failures and returns an empty list, so
                // this catch is a second guard around it.
                result.AddRange(await GetVehicleLocations(locationRequest));
            }
            catch (Exception e)
            {
                // Failures whose message contains "404" are dropped without a warning, so a
                // not-found response yields an empty list silently.
                if (!e.Message.Contains("404"))
                {
                    LogHost.Log(this).Warn($"Failed to retrieve locations for vin '{vin}'.  {e.Message}");
                }
            }

            return result;
        }

        /// <summary>
        /// Retrieves up to the maximum allowable entries per time window for a specified vehicle
        /// </summary>
        public async Task<IEnumerable<ConnectedVehicleLocation>> GetVehicleLocations(string vin, DateTime start, DateTime? stop = null, int? size = null)
        {
            List<ConnectedVehicleLocation> result = new();

            var parameters = new QueryStringCollection();
            parameters["vin"] = vin;
            // Both ends of the window go out as UTC round-trip ("o") strings, for example ending
            // in "T10:00:00.0000000Z".
            parameters["start"] = start.ToUniversalTime().ToString("o");
            // With no stop the window ends at the moment of the call; recursive pages pass the
            // caller's stop through, so a null stop is re-evaluated as a new "now" for each page.
            parameters["stop"] = stop?.ToUniversalTime().ToString("o") ?? DateTime.UtcNow.ToString("o");
            // The page number stays 1 on every call, because paging is done by moving start
            // forward rather than by asking for page 2.
            parameters["page"] = "1";
            parameters["size"] = size?.ToString() ?? MaxLocationHistorySize.ToString();

            using HttpResponseMessage response = await MakeGetRequest(LocationHistoryRoute, queryString: parameters);
            // There is no try here, so a failed page, including one fetched by recursion, throws
            // to the caller and any points already gathered are lost.
            response.EnsureSuccessStatusCode();

            if (HasContent(response))
            {
                VehicleLocationHistoryResponseDto locations = await response.DeserializeResponse<VehicleLocationHistoryResponseDto>();

                if (locations != null)
                {
                    // A response with a null Locations list gives an empty result rather than
                    // null.
                    result = locations.Locations?.Select(x => x.ToModel()).ToList() ?? new List<ConnectedVehicleLocation>();

                    // Records above Size means more points exist than this response held. The next
                    // window starts 1 ms after the last returned point so it is not fetched twice,
                    // e.g. a last point at 10:00:00.000 gives a start of 10:00:00.001. The
                    // recursive call keeps the caller's stop but uses the default size.
                    if (locations.Records > locations.Size)
                    {
                        // Each further page adds one level of recursion, and its points are
                        // appended after those of the current page.
                        result.AddRange(await GetVehicleLocations(vin, result.Last().Time.AddMilliseconds(1), stop));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Retrieves locations from API based on the request parameters
        /// </summary>
        public async Task<List<ConnectedVehicleLocation>> GetVehicleLocations(ConnectedVehicleLocationRequest request)
        {
            // A null request throws before the try, so this error is not swallowed like HTTP
            // failures are.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            List<ConnectedVehicleLocation> result = new();

            QueryStringCollection parameters = new();
            parameters["vin"] = request.Vin;
            parameters["count"] = request.Count.ToString();
            // Written as lowercase literals because bool.ToString would give "True" or "False".
            parameters["cached"] = request.Cached ? "true" : "false";
            // Since is only sent when set, so the backend applies its own default otherwise.
            if (request.Since.HasValue)
            {
                parameters["since"] = request.Since.Value.ToUniversalTime().ToString("o");
            }

            try
            {
                using HttpResponseMessage response = await MakeGetRequest(LocationRoute, queryString: parameters);
                response.EnsureSuccessStatusCode();

                if (HasContent(response))
                {
                    VehicleLocationResponseDto locations = await response.DeserializeResponse<VehicleLocationResponseDto>();

                    if (locations != null)
                    {
                        result = locations.Locations?.Select(x => x.ToModel()).ToList() ?? new List<ConnectedVehicleLocation>();
                    }
                }
            }
            catch (Exception e)
            {
                // As in the count overload, not-found failures produce an empty list without a log
                // entry.
                if (!e.Message.Contains("404"))
                {
                    LogHost.Log(this).Warn($"Failed to retrieve locations for vin '{request.Vin}'.  {e.Message}");
                }
            }

            return result;
        }

        /// <summary>
        /// Get latest locations for multiple vehicles
        /// </summary>
        /// <param name="requests">IEnumerable of ConnectedVehicleLocationRequests</param>
        /// <returns>Task with list of ConnectedVehicleLocation</returns>
        public async Task<Dictionary<string, List<ConnectedVehicleLocation>>> GetVehicleLocations(
            IEnumerable<ConnectedVehicleLocationRequest> requests)
        {
            // Null throws, while an empty sequence returns an empty dictionary without calling the
            // backend.
            if (requests == null)
            {
                throw new ArgumentNullException(nameof(requests));
            }

            Dictionary<string, List<ConnectedVehicleLocation>> result = new();
            // Any(), the POST body and Count() in the catch each enumerate requests, so a lazy
            // sequence is run more than once.
            if (!requests.Any())
            {
                return result;
            }

            try
            {
                using HttpResponseMessage response = await MakePostRequest(LocationMultipleVehiclesRoute, requests);
                response.EnsureSuccessStatusCode();

                if (HasContent(response))
                {
                    MultipleVehicleLocationResponseDto locations = await response.DeserializeResponse<MultipleVehicleLocationResponseDto>();

                    if (locations?.Responses != null)
                    {
                        // Replaces the empty dictionary; if an Add below throws, the catch returns
                        // whatever entries were added before it.
                        result = new Dictionary<string, List<ConnectedVehicleLocation>>();
                        foreach (var location in locations.Responses)
                        {
                            // Responses without a VIN cannot be keyed and are skipped.
                            if (!string.IsNullOrEmpty(location.Vin))
                            {
                                var vehicleResults = location?.Locations?.Select(x => x.ToModel()).ToList() ?? new List<ConnectedVehicleLocation>();
                                // Add throws on a duplicate VIN, which ends the loop through the
                                // catch below with only the earlier entries kept.
                                result.Add(location.Vin, vehicleResults);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogHost.Log(this).Warn($"Failed to retrieve locations for {requests.Count()} vehicles.  {e.Message}");
            }

            return result;
        }

        /// <summary>
        /// Get Inventory for firmware at the device level
        /// </summary>
        /// <returns>DeviceInventoryResponse</returns>
        public async Task<DeviceInventoryResponse> GetOperationInventoryByVehicle(string vin)
        {
            // Null is returned on failure, on an empty body or on a null deserialization.
            DeviceInventoryResponse result = null;

            try
            {
                using HttpResponseMessage response = await MakeGetRequest(OperationRoute + vin + "/operationinventory");
                response.EnsureSuccessStatusCode();

                if (HasContent(response))
                {
                    var inventory = await response.DeserializeResponse<DeviceInventoryResponse>();

                    if (inventory != null)
                    {
                        result = inventory;
                    }
                }
            }
            catch (Exception e)
            {
                LogHost.Log(this).Warn($"Failed to retrieve operation inventory for vin '{vin}'.  {e.Message}");
            }

            return result;
        }
    }
}
