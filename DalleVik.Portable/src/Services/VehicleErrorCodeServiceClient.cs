/*
 * Looks up the details of one vehicle error code at the errorcodes endpoint of the API under
 * AppConfig.EtcApiBaseUrl and converts the returned DTO to a VehicleErrorCode. Any exception,
 * cancellation included, is logged as a warning and returned as null, the same result as an empty
 * answer.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs.EtcApi;
using Splat;

namespace DalleVik.Portable.Services
{
    public class VehicleErrorCodeServiceClient : ServiceClientBase, IEnableLogger, IVehicleErrorCodeServiceClient
    {
        protected override System.Uri BaseUri => new System.Uri($"{AppConfig.EtcApiBaseUrl}api/v1/");

        private string controllerName = "errorcodes";

        public VehicleErrorCodeServiceClient(
            HttpClient httpClient,
            IAuthStateService authStateService) : base(httpClient, authStateService)
        {
        }

        public async Task<VehicleErrorCode> GetErrorCodeInformation(
            VehicleClassCode classCode,
            string errorCode,
            CancellationTokenSource cancellationTokenSource = null)
        {
            try
            {
            // For classCode C and errorCode "E1" the path is "errorcodes/group/C/code/E1",
            // relative to a BaseUri ending in "api/v1/".
            using var response = await MakeGetRequest($"{controllerName}{$"/group/{classCode}"}{($"/code/{errorCode}")}", cancellationTokenSource);

                if (HasContent(response))
                {
                    var vehicleErrorCodeDto = await response.DeserializeResponse<VehicleErrorCodeDto>();

                    if (vehicleErrorCodeDto != null)
                    {
                        return vehicleErrorCodeDto.ConvertToVehicleError();
                    }
                }

                // Reached when the response has no content or deserializes to null.
                return null;
            }
            catch(System.Exception ex)
            {
                this.Log().Warn($"VehicleErrorCodeServiceClient.GetErrorCodeInformation - exception: {ex.Message}");

                return null;
            }
        }
    }
}
