/*
 * Reads and writes vehicle settings on the connected-vehicle API, converting VehicleSettingsDto to
 * VehicleSettings. Both reads map 404 to null and 401 to UserUnauthorizedException, and they throw
 * on any other failure status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public class VehicleSettingsServiceClient : ServiceClientBase, IVehicleSettingsServiceClient
    {
        private const string BaseRoute = "api/v1";
        private const string VehicleSettingsRoute = "api/v1/vehicle-settings/";
        private const string VehicleSettingsDataEndpointName = "/ride";
        private const string VehicleSettingsMultipleVehiclesEndpointName = "ride/multiple-vehicles";

        /// <summary>
        /// Overrides the base address so these routes are relative to
        /// AppConfig.ConnectedVehicleApiBaseUrl; a new Uri is built on each access.
        /// </summary>
        protected override Uri BaseUri => new Uri(AppConfig.ConnectedVehicleApiBaseUrl);

        public VehicleSettingsServiceClient(HttpClient httpClient, IAuthStateService authService)
            : base(httpClient, authService)
        {
        }

        public async Task<VehicleSettings> Get(string vehicleVin)
        {
            // The route puts the VIN between the two constants, so VIN ABC123 gives
            // api/v1/vehicle-settings/ABC123/ride.
            using (var response = await MakeGetRequest(VehicleSettingsRoute + vehicleVin + VehicleSettingsDataEndpointName))
            {
                // 404 means no settings for this VIN and returns null. 401 is checked before
                // EnsureSuccessStatusCode so it surfaces as UserUnauthorizedException instead of a
                // generic HTTP error.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    return null;
                }

                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new UserUnauthorizedException();
                }

                response.EnsureSuccessStatusCode();

                if (HasContent(response))
                {
                    var vehicleSettingsResult = await response.DeserializeResponse<VehicleSettingsDto>();
                    return vehicleSettingsResult?.ConvertToVehicleSettings();
                }

                // A success with no body also yields null, so null does not tell missing settings
                // apart from an empty response.
                return null;
            }
        }

        public async Task<IEnumerable<VehicleSettings>> Get(IEnumerable<string> vehicleVins)
        {
            // The VIN list is posted as the request body to
            // api/v1/vehicle-settings/ride/multiple-vehicles.
            using (var response = await MakePostRequest(VehicleSettingsRoute + VehicleSettingsMultipleVehiclesEndpointName, vehicleVins))
            {
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    return null;
                }

                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new UserUnauthorizedException();
                }

                response.EnsureSuccessStatusCode();

                if (HasContent(response))
                {
                    var vehicleSettingsResult = await response.DeserializeResponse<IEnumerable<VehicleSettingsDto>>();
                    // Select is deferred, so each DTO is converted only when the caller enumerates
                    // the result, after the response has been disposed.
                    return vehicleSettingsResult?.Select(dto => dto.ConvertToVehicleSettings());
                }

                return null;
            }
        }

        public async Task Post(string vehicleVin, VehicleSettingsDto vehicleSettingsDto)
        {
            // The response body is not read; a non-success status throws.
            using (var response = await MakePostRequest(VehicleSettingsRoute + vehicleVin + VehicleSettingsDataEndpointName, vehicleSettingsDto))
            {
                response.EnsureSuccessStatusCode();
            }
        }
    }
}
