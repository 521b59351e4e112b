/*
 * Reads a vehicle's latest readings and posts new ones over HTTP, using the ServiceClientBase
 * helpers to send requests and deserialize bodies. Get and Post build the same route from the two
 * constants and check for 401 before any other status.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public class VehicleDataServiceClient : ServiceClientBase, IVehicleDataServiceClient
    {
        private const string ControllerName = "/vehicle";
        private const string VehicleDataEndpointName = "/readings";

        public VehicleDataServiceClient(HttpClient httpClient, IAuthStateService authService) : base(httpClient, authService)
        {
        }

        /// <summary>
        /// A 401 surfaces as UserUnauthorizedException, and any other non-success status throws
        /// from EnsureSuccessStatusCode. An empty body or a null DTO yields null.
        /// </summary>
        public async Task<VehicleData> Get(string vehicleGuid)
        {
            // Route example: /vehicle/{guid}/readings, with the guid in its default string form.
            using (var response = await this.MakeGetRequest($"{ControllerName}/{vehicleGuid}{VehicleDataEndpointName}"))
            {
                // The 401 check must come before EnsureSuccessStatusCode, which would otherwise
                // throw HttpRequestException for it and hide UserUnauthorizedException.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new UserUnauthorizedException();
                }

                response.EnsureSuccessStatusCode();

                if (!HasContent(response))
                {
                    return null;
                }

                var dto = await response.DeserializeResponse<VehicleDataDto>();

                if (dto != null)
                {
                    var vehicleData = dto.ConvertToVehicleData();

                    return vehicleData;
                }
            }

            return null;
        }

        public async Task Post(string vehicleGuid, VehicleDataDto dto)
        {
            // The using declaration disposes the response when the method exits, whether it
            // returns or throws.
            using var response = await MakePostRequest($"{ControllerName}/{vehicleGuid}{VehicleDataEndpointName}", dto);

            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new UserUnauthorizedException();
            }

            // On success Post ignores any response body, and the caller only learns that no
            // exception was thrown.
            response.EnsureSuccessStatusCode();
        }
    }
}
