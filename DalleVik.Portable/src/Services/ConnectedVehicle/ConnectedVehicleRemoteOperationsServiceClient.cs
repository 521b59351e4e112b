/*
 * Wraps the remote-operations web API for connected vehicles: GET queries list operations by VIN,
 * optional command code and status, or fetch eligibility per VIN, and a POST creates one or more
 * operations in a single request. Every call goes through the base class's MakeGetRequest or
 * MakePostRequest against BaseUri, with a cancellation source from CreateLinkedCTS. Responses are
 * checked with EnsureSuccessStatusCode and then deserialized. The batch methods let failures
 * propagate to the caller. The by-VIN and eligibility lookups log failures and return an empty or
 * null result. Posting reports failure through a synthetic "failed" operation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.ConnectedVehicle.RemoteOperations;
using DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.RemoteOperations;
using DalleVik.RemoteOperations;
using DalleVik.RemoteOperations.Contracts;
using DalleVik.RemoteOperations.Http.Clients;
using DalleVik.RemoteOperations.Models;
using Splat;

namespace DalleVik.Portable.Services.ConnectedVehicle
{
    /// <summary>
    /// The HttpClient and auth state service go straight to ServiceClientBase, so request sending
    /// and authentication are handled there. The public methods here only build routes and query
    /// strings and interpret the responses.
    /// </summary>
    public class ConnectedVehicleRemoteOperationsServiceClient : ServiceClientBase,
                                                                 IConnectedVehicleRemoteOperationsServiceClient,
                                                                 IRemoteOperationsHttpClient
    {
        public ConnectedVehicleRemoteOperationsServiceClient(HttpClient httpClient, IAuthStateService authService) : base(httpClient, authService)
        {

        }

        /// <summary>
        /// The GET queries use the v1 routes. Only posting uses RemoteOperationsRouteV2.
        /// </summary>
        const string BaseRouteV1 = "/api/v1";
        const string BaseRouteV2 = "/api/v2";
        const string RemoteOperationsRouteV1 = "/api/v1/remote-operations";
        const string RemoteOperationsRouteV2 = "/api/v2/remote-operations";
        const string EligibilityRouteV1 = "/api/v1/eligibility";

        /// <summary>
        /// A new Uri is built from configuration on every access, so an invalid configured URL
        /// throws UriFormatException at request time rather than at construction.
        /// </summary>
        protected override Uri BaseUri => new Uri(AppConfig.RemoteOperationsApiBaseUrl);

        private bool showDebugInfo;

        /// <summary>
        /// Sends one GET per VIN and command code, or one GET per VIN when it has no codes, and
        /// appends the results in request order. For example, args A with codes [c1, c2] and B with
        /// none make three requests. Null or empty args return an empty list, and items with an
        /// empty VIN are skipped. Nothing is caught, so a failed response throws
        /// HttpRequestException and the results gathered so far are lost.
        /// </summary>
        public async Task<IEnumerable<VehicleCommandUpdateContract>> GetRemoteOperationsStatuses(IEnumerable<IRemoteOpsCommandCodeArgs> args, CancellationToken cancellationToken = default)
        {
            var result = new List<VehicleCommandUpdateContract>();
            if (args?.Any() != true)
            {
                return result;
            }

            foreach (var item in args)
            {
                if (!string.IsNullOrEmpty(item.Vin))
                {
                    if (item.CommandCodes?.Any() == true)
                    {
                        foreach (var commandCode in item.CommandCodes)
                        {
                            // The code is sent in its numeric form from GetNumericalCode,
                            // alongside the VIN.
                            var queryParams = new QueryStringCollection
                                {
                                    {"vin", item.Vin },
                                    {"code", commandCode.GetNumericalCode() }
                                };

                            // The using block disposes each response before the next request is
                            // sent. CreateLinkedCTS gives null when no token was passed.
                            using (var fullResponse = await MakeGetRequest(RemoteOperationsRouteV1, CreateLinkedCTS(cancellationToken), queryParams))
                            {
                                fullResponse.EnsureSuccessStatusCode();
                                var remoteOperations = await fullResponse.DeserializeResponse<IEnumerable<VehicleCommandUpdateContract>>();
                                // A null or empty body adds nothing, so an operation-less VIN does
                                // not fail the batch.
                                if (remoteOperations?.Any() == true)
                                {
                                    result.AddRange(remoteOperations);
                                }
                            }
                        }
                    }
                    else
                    {
                        QueryStringCollection queryParams = new QueryStringCollection
                            {
                                {"vin", item.Vin }
                            };

                        using (var fullResponse = await MakeGetRequest(RemoteOperationsRouteV1, CreateLinkedCTS(cancellationToken), queryParams))
                        {
                            fullResponse.EnsureSuccessStatusCode();
                            var remoteOperations = await fullResponse.DeserializeResponse<IEnumerable<VehicleCommandUpdateContract>>();
                            if (remoteOperations?.Any() == true)
                            {
                                result.AddRange(remoteOperations);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Makes one GET per item with a non-empty VIN to the eligibility route and collects one
        /// contract per response, skipping null bodies. There is no try/catch, so any non-success
        /// status throws and aborts the remaining VINs.
        /// </summary>
        public async Task<IEnumerable<VehicleCommandEligibilityContract>> GetRemoteOperationsEligibilities(IEnumerable<IRemoteOpsCommandCodeArgs> args, CancellationToken cancellationToken = default)
        {
            var result = new List<VehicleCommandEligibilityContract>();
            foreach (var item in args)
            {
                if (!string.IsNullOrEmpty(item.Vin))
                {
                    // The VIN is appended as the last path segment, formatted with the invariant
                    // culture.
                    var path = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", EligibilityRouteV1, item.Vin);
                    using (var fullResponse = await MakeGetRequest(path, CreateLinkedCTS(cancellationToken)))
                    {
                        fullResponse.EnsureSuccessStatusCode();
                        var remoteOperations = await fullResponse.DeserializeResponse<VehicleCommandEligibilityContract>();
                        if (remoteOperations != null)
                        {
                            result.Add(remoteOperations);
                        }
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// A null or empty VIN throws before the try block, so that ArgumentException reaches the
        /// caller. A failed request, a non-success status and even cancellation are logged and
        /// turned into an empty sequence.
        /// </summary>
        public async Task<IEnumerable<RemoteOperation>> GetRemoteOperationsByVinAsync(string vin, string code = null, int? top = null, CancellationToken cancellationToken = default)
        {
            bool remoteWake = default;

            if (string.IsNullOrEmpty(vin))
            {
                throw new ArgumentException("VIN cannot be null or empty", nameof(vin));
            }

            try
            {
                var queryParams = new QueryStringCollection
                {
                    {"vin", vin }
                };

                if (!string.IsNullOrEmpty(code))
                {
                    queryParams.Add("code", code);
                    if (code == "3001")
                    {
                        remoteWake = true;
                    }
                }

                if (top != null)
                {
                    queryParams.Add("top", top.Value.ToString());
                }

                // A status filter is always sent, so only operations in these states are returned.
                queryParams.Add("status", "Pending,PendingKeyOn,SentToVehicle,Processing,ProcessedOnDevice");

                if (remoteWake == true)
                {
                    queryParams.Add("status", "Pending,PendingKeyOn,SentToVehicle,Processing,ProcessedOnDevice");
                }

                using (var fullResponse = await MakeGetRequest(RemoteOperationsRouteV1, CreateLinkedCTS(cancellationToken), queryParams))
                {
                    fullResponse.EnsureSuccessStatusCode();
                    var remoteOperations = await fullResponse.DeserializeResponse<IEnumerable<RemoteOperationLastDto>>();
                    // Select is deferred, so ToModel runs when the caller enumerates the result,
                    // outside this method's catch. A null body gives an empty sequence.
                    return remoteOperations?
                            .Select(dto => dto.ToModel()) ?? Enumerable.Empty<RemoteOperation>();
                }
            }
            catch (Exception e)
            {
                this.Log().Warn(e, $"Failed to get remote operations for vin '{vin}'.");
            }

            return Enumerable.Empty<RemoteOperation>();
        }

        /// <summary>
        /// Same query and error handling as GetRemoteOperationsByVinAsync, but the body is read as
        /// VehicleCommandUpdateLastDto and mapped to contracts instead of RemoteOperation models.
        /// </summary>
        public async Task<IEnumerable<VehicleCommandUpdateContract>> GetRemoteOpsByVinAsync(string vin, string code = null, int? top = null, CancellationToken cancellationToken = default)
        {
            bool remoteWake = default;

            if (string.IsNullOrEmpty(vin))
            {
                throw new ArgumentException("VIN cannot be null or empty", nameof(vin));
            }

            try
            {
                var queryParams = new QueryStringCollection
                {
                    {"vin", vin }
                };

                if (!string.IsNullOrEmpty(code))
                {
                    queryParams.Add("code", code);
                    if (code == "3001")
                    {
                        remoteWake = true;
                    }
                }

                if (top != null)
                {
                    queryParams.Add("top", top.Value.ToString());
                }

                queryParams.Add("status", "Pending,PendingKeyOn,SentToVehicle,Processing,ProcessedOnDevice");

                if (remoteWake == true)
                {
                    queryParams.Add("status", "Pending,PendingKeyOn,SentToVehicle,Processing,ProcessedOnDevice");
                }

                using (var fullResponse = await MakeGetRequest(RemoteOperationsRouteV1, CreateLinkedCTS(cancellationToken), queryParams))
                {
                    fullResponse.EnsureSuccessStatusCode();
                    var remoteOperations = await fullResponse.DeserializeResponse<IEnumerable<VehicleCommandUpdateLastDto>>();
                    return remoteOperations?
                            .Select(dto => dto.ToModel()) ?? Enumerable.Empty<VehicleCommandUpdateContract>();
                }
            }
            catch (Exception e)
            {
                this.Log().Warn(e, $"Failed to get remote operations for vin '{vin}'.");
            }

            return Enumerable.Empty<VehicleCommandUpdateContract>();
        }

        /// <summary>
        /// No cancellation source is passed, and the VIN is not validated. A 401 or an empty body
        /// yields null, and so does a null deserialized body. Any other non-success status or
        /// exception is logged and also yields null, so callers cannot tell these cases apart.
        /// </summary>
        public async Task<Eligibility> GetEligibilityByVin(string vin)
        {
            try
            {
                var path = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", EligibilityRouteV1, vin);
                using (var fullResponse = await MakeGetRequest(path, null))
                {
                    // This check comes before EnsureSuccessStatusCode; otherwise a 401 would throw
                    // and be logged as a warning.
                    if (fullResponse.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        return null;
                    }

                    fullResponse.EnsureSuccessStatusCode();
                    if (!HasContent(fullResponse))
                    {
                        return null;
                    }
                    var response = await fullResponse.DeserializeResponse<EligibilityDto>();
                    if (response != null)
                    {
                        return response.ConvertToEligibility();
                    }
                }
            }
            catch (Exception e)
            {
                this.Log().Warn(e, "Failed to retrieve Eligibility data for " + vin);
                return null;
            }

            return null;
        }

        /// <summary>
        /// Wraps the single code in a one-entry dictionary and delegates to the batch overload. A
        /// null code throws from Dictionary.Add before any request is made.
        /// </summary>
        public async Task<RemoteOperation> PostRemoteOperationsAsync(string vin, string code, DateTime? startDate = null, IDictionary<string, object> additionalProperties = null, CancellationToken cancellationToken = default)
        {
            var codesAndAdditionalProperties = new Dictionary<string, IDictionary<string, object>>();
            codesAndAdditionalProperties.Add(code, additionalProperties);
            return await PostRemoteOperationsAsync(vin, codesAndAdditionalProperties, startDate, cancellationToken);
        }

        /// <summary>
        /// Builds one request body per code, sharing the VIN and start date, and posts them all as
        /// one list. The validation exceptions escape to the caller. A success returns null. Any
        /// failure returns a RemoteOperation marked "failed" instead of throwing, so callers must
        /// treat a non-null result as the error signal.
        /// </summary>
        public async Task<RemoteOperation> PostRemoteOperationsAsync(string vin, IDictionary<string, IDictionary<string, object>> codesAndAdditionalProperties, DateTime? startDate = null, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(vin))
            {
                throw new ArgumentException("VIN cannot be null or empty", nameof(vin));
            }

            if (codesAndAdditionalProperties == null || codesAndAdditionalProperties.Count() == 0)
            {
                throw new ArgumentException("Codes cannot be null or empty", nameof(codesAndAdditionalProperties));
            }

            var bodies = new List<CreateRemoteOperationRequestDto>();
            foreach (var item in codesAndAdditionalProperties)
            {
                var body = new CreateRemoteOperationRequestDto()
                {
                    VIN = vin,
                    Code = item.Key,
                    StartDate = startDate,
                    AdditionalProperties = item.Value
                };

                bodies.Add(body);
            }

            try
            {
                using (var fullResponse = await MakePostRequest(RemoteOperationsRouteV2, bodies, CreateLinkedCTS(cancellationToken)))
                {
                    fullResponse.EnsureSuccessStatusCode();
                }
            }
            catch (Exception e)
            {
                // Network exceptions are not logged, but they still produce the failed result
                // below.
                if (!e.IsNetworkException())
                {
                    this.Log().Warn(e, $"Failed to PostRemoteOperationsAsync: {e.Message}");
                }

                // Only the first key in the dictionary's enumeration order is reported, even when
                // several codes were posted.
                return new RemoteOperation
                {
                    Code = codesAndAdditionalProperties.Keys.First(),
                    Status = "failed",
                    FailureReason = "unknown"
                };
            }

            return null;
        }

        /// <summary>
        /// A default token maps to null rather than a linked source, so requests made without a
        /// token carry no cancellation source.
        /// </summary>
        private CancellationTokenSource CreateLinkedCTS(CancellationToken cancellationToken)
        {
            return cancellationToken == default
                ? null
                : CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        }

    }
}
