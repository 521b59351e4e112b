/*
 * Fetches the privacy settings for one VIN from the vehicle-privacy-settings endpoint under
 * AppConfig.ConnectedVehicleApiBaseUrl and converts the DTO to VehiclePrivacySettings.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public class VehiclePrivacySettingsServiceClient : ServiceClientBase, IVehiclePrivacySettingsServiceClient
    {
        private const string BaseRoute = "api/v1";
        private const string EndpointName = "vehicle-privacy-settings";

        protected override Uri BaseUri => new Uri(AppConfig.ConnectedVehicleApiBaseUrl);

        public VehiclePrivacySettingsServiceClient(HttpClient httpClient, IAuthStateService authService) : base(httpClient, authService)
        {
        }

        public async Task<VehiclePrivacySettings> Get(string vin)
        {
            // For VIN "ABC" the path is "api/v1/vehicle-privacy-settings/ABC".
            using (var response = await this.MakeGetRequest($"{BaseRoute}/{EndpointName}/{vin}"))
            {
                // Unauthorized becomes a null result. Any other unsuccessful status makes
                // EnsureSuccessStatusCode throw an HttpRequestException to the caller.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return null;
                }

                response.EnsureSuccessStatusCode();

                if (!HasContent(response))
                {
                    return null;
                }

                var dto = await response.DeserializeResponse<VehiclePrivacySettingsDto>();

                if (dto != null)
                {
                    return dto.ConvertToVehiclePrivacySettings();
                }
            }

            return null;
        }

        /// <summary>
        /// A default token gives null instead of a linked source. Otherwise the returned source is
        /// canceled when the given token is.
        /// </summary>
        private CancellationTokenSource CreateLinkedCTS(CancellationToken cancellationToken)
        {
            if (cancellationToken == default)
            {
                return null;
            }

             return CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        }
    }
}
