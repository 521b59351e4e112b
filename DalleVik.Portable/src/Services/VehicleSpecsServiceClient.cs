/*
 * Queries the wholegoods endpoint of the API under AppConfig.EtcApiBaseUrl for the specs of one
 * model number in the en-us locale, optionally narrowed by class code, and converts the first
 * result to a VehicleSpec. Exceptions and unsuccessful statuses are logged as warnings and return
 * null. Empty results also return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.VehicleSpecs;
using DalleVik.Portable.Models.DTOs.EtcApi;
using Splat;

namespace DalleVik.Portable.Services
{
    public class VehicleSpecsServiceClient : ServiceClientBase, IEnableLogger, IVehicleSpecsServiceClient
    {

        protected override Uri BaseUri => new Uri($"{AppConfig.EtcApiBaseUrl}api/v1/");

        private readonly string controllerName = "wholegoods";
        private readonly string locale = "en-us";

        public VehicleSpecsServiceClient(
            HttpClient httpClient,
            IAuthStateService authStateService) : base(httpClient, authStateService)
        {
        }

        public async Task<VehicleSpec> GetVehicleSpec(string modelId, VehicleClassCode? classCode = null, CancellationToken cancellationToken = default)
        {
            var queryParams = new QueryStringCollection
            {
                {"modelNumber", modelId},
                {"locale", locale}
            };

            // The plc value is the class code's ToString text. With classCode null, only
            // modelNumber and locale are sent, e.g. modelNumber=M1 and locale=en-us for modelId
            // "M1".
            if (classCode != null)
            {
                queryParams.Add("plc", classCode.ToString());
            }

            CancellationTokenSource linkedCancellationToken = null;
            // A token that cannot be canceled, such as default, leaves the source null, so no
            // linked source is created.
            if (cancellationToken is { CanBeCanceled: true })
            {
                linkedCancellationToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            }

            try
            {
                using var response = await MakeGetRequest(
                    $"{controllerName}",
                    tokenSource: linkedCancellationToken,
                    queryString: queryParams
                );

                // A non-success status throws here and ends in the catch below, which returns
                // null.
                response.EnsureSuccessStatusCode();

                if (HasContent(response))
                {
                    var vehicleSpecs = await response.DeserializeResponse<IEnumerable<VehicleSpecDto>>();

                    // Only the first spec in the list is converted. An empty list or a null first
                    // element gives null.
                    if (vehicleSpecs != null && vehicleSpecs.FirstOrDefault() != null)
                    {
                        return vehicleSpecs.First().ConvertToVehicleSpec();
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                this.Log().Warn($"VehicleSpecsServiceClient.GetVehicleSpec - exception: {ex.Message}");
                return null;
            }
        }
    }
}
