using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSummary;
using Splat;

namespace DalleVik.Portable.Services.ConnectedVehicle
{
    public class ConnectedVehicleSummaryServiceClient : ServiceClientBase, IConnectedVehicleSummaryServiceClient
    {
        private const string BaseRoute = "api/v1/summaries";
        private const string VehicleSummaryEndpoint = "/vehicle";
        private bool showDebugInfo;

        protected override Uri BaseUri => new Uri(AppConfig.ConnectedVehicleApiBaseUrl);

        public ConnectedVehicleSummaryServiceClient(HttpClient httpClient, IAuthStateService authService) : base(httpClient, authService) { }

        public async Task<ConnectedVehicleSummary> Post(ConnectedVehicleSummaryRequest vehicleSummaryRequest, System.Threading.CancellationTokenSource tokenSource = null)
        {
            if (String.IsNullOrEmpty(vehicleSummaryRequest?.Vehicle?.Vin))
            {
                throw new ArgumentNullException("Missing required VIN data to request summary.");
            }

            var results = await Post(new List<ConnectedVehicleSummaryRequest> { vehicleSummaryRequest }, tokenSource);

            return results.FirstOrDefault();
        }

        public async Task<IEnumerable<ConnectedVehicleSummary>> Post(IEnumerable<ConnectedVehicleSummaryRequest> vehicleSummaryRequests, System.Threading.CancellationTokenSource tokenSource = null)
        {
            if (vehicleSummaryRequests?.Any() == false || vehicleSummaryRequests.Any(a => String.IsNullOrEmpty(a.Vehicle?.Vin)))
            {
                throw new ArgumentNullException("Missing required VIN data to request summary.");
            }

            var results = new List<ConnectedVehicleSummary>();
            var content = new List<VehicleSummaryRequestDto>();
            foreach (var vehicleSummaryRequest in vehicleSummaryRequests)
            {
                var request = new VehicleSummaryRequestDto()
                {
                    Vin = vehicleSummaryRequest.Vehicle.Vin,
                    LocationHistorySize = vehicleSummaryRequest.LocationHistorySize,
                };

                if (vehicleSummaryRequest.DateSinceLastRequest != null)
                {
                    request.Since = vehicleSummaryRequest.DateSinceLastRequest.Value;
                }

                if (vehicleSummaryRequest.GetActiveAlerts != null)
                {
                    request.ActiveAlert = vehicleSummaryRequest.GetActiveAlerts.Value;
                }

                if (vehicleSummaryRequest.GetLocationSecuritySettings != null)
                {
                    request.LocationSecuritySettings = vehicleSummaryRequest.GetLocationSecuritySettings.Value;
                }

                if (vehicleSummaryRequest.GetIgnitionSecurity != null)
                {
                    request.IgnitionSecurity = vehicleSummaryRequest.GetIgnitionSecurity.Value;
                }

                if (vehicleSummaryRequest.GetPrivacySettings != null)
                {
                    request.PrivacySettings = vehicleSummaryRequest.GetPrivacySettings.Value;
                }

                if (vehicleSummaryRequest.GetRideSettings != null)
                {
                    request.RideSettings = vehicleSummaryRequest.GetRideSettings.Value;
                }

                if (vehicleSummaryRequest.GetStatus != null)
                {
                    request.Status = vehicleSummaryRequest.GetStatus.Value;
                }

                if (vehicleSummaryRequest.GetTelemetry != null)
                {
                    request.Telemetry = vehicleSummaryRequest.GetTelemetry.Value;
                }

                if (vehicleSummaryRequest.GetLocationHistory != null)
                {
                    request.LocationHistory = vehicleSummaryRequest.GetLocationHistory.Value;
                }

                if (vehicleSummaryRequest.GetLatestLocation != null)
                {
                    request.LatestLocation = vehicleSummaryRequest.GetLatestLocation.Value;
                }

                if (vehicleSummaryRequest.GetRemoteOperationsCodes?.Any() == true)
                {
                    request.RemoteOperationsCodes.AddRange(vehicleSummaryRequest.GetRemoteOperationsCodes);
                }

                content.Add(request);
            }

            var endpoint = $"{BaseRoute}{VehicleSummaryEndpoint}";

            using (var response = await MakePostRequest(endpoint, content, tokenSource))
            {
                // A 303 See Other (RedirectMethod) reply yields an empty result instead of an error.
                if (response.StatusCode == HttpStatusCode.RedirectMethod)
                    return results;

                response.EnsureSuccessStatusCode();
                if (HasContent(response))
                {
                    var json = string.Empty;
                    var readString = await response?.Content?.ReadAsStringAsync();
#if DEBUG
                    if (showDebugInfo)
                        System.Console.WriteLine("GetVehicleSummary readString " + readString);
#endif

                    // This allows us continue to wrap the response json with backslashes within the lambda command
                    // It also allows us to remove the backslashes in debug mode to avoid deserialize errors
                    json = JsonConvert.DeserializeObject<string>(JsonConvert.SerializeObject(readString));

#if DEBUG
                    if (showDebugInfo)
                        System.Console.WriteLine("GetVehicleSummary  json " + json);
#endif
                    var dto = await new HttpResponseMessage() { Content = new StringContent(json) }.DeserializeResponse<IEnumerable<VehicleSummaryDto>>();
                    if (dto != null)
                    {
                        foreach (var summary in dto)
                            results.Add(summary.ToModel());
                    }
                }
            }
            return results;
        }


    }
}
